/*
 * Fills a checkbox grid from the snap-in's repository of services and shows the current row's
 * description and workflow markup in the side panes. MMC must call Initialize with the FormView
 * before any loader runs, because every loader and lookup reaches the repository through that
 * view's snap-in. Each loader clears the grid and adds one row per service in the designer's
 * column order, with the Select checkbox first and the id string last; later lookups find services
 * again through that id column. Clicking a row loads its service into the preview, clicking the
 * first column toggles its checkbox, and each checkbox change is passed to
 * RaiseEventOnChangeSelect subscribers. SelectedServices reads back the ids of the checked rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Transactions;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole.UserControls
{
    public partial class ServicesWithPreviewControl : UserControl, IFormViewControl
    {
        /// <summary>
        /// Set only by Initialize; every method that reads the repository dereferences it, so none
        /// may run before Initialize.
        /// </summary>
        private FormView _view = null;
        /// <summary>
        /// The service now shown in the preview panes, kept so SelectedService can compare the
        /// clicked row's id with it before querying again.
        /// </summary>
        private Service selectedService = null;

        public ServicesWithPreviewControl ()
        {
            InitializeComponent ();
        }

        public virtual void Initialize ( FormView view )
        {
            this._view = view;
        }

        /// <summary>
        /// Passing null lists every service, and true or false lists only services whose isTemplate
        /// equals it. Any service with at least one GroupOfServices row, in any domain, is left
        /// out.
        /// </summary>
        public void LoadServices ( bool? isTemplate )
        {
            this.dataGridView1.Rows.Clear ();

            // The repository is reached through _view.SnapIn here, while the other methods go
            // through _view.ScopeNode.SnapIn.
            var repository = ( (LocalRepositorySnapIn)this._view.SnapIn ).Repository;
            using ( var transaction = new TransactionScope () )
            {
                var result = from s in repository.Services
                             where isTemplate == null ? true : ( s.isTemplate == isTemplate )
                             select new ServiceInfo 
                             {
                                 // Enum.Parse below is case-insensitive (third argument true) and
                                 // throws if the stored authoring type names no AuthoringType
                                 // member.
                                 Id = s.id.ToString (),
                                 Name = s.name,
                                 Topic = s.topic,
                                 Version = s.version,
                                 BaseAddresses = s.baseAddresses,
                                 AuthoringType = (AuthoringType)Enum.Parse ( typeof ( AuthoringType ), s.AuthoringTypes.authoringType, true ),
                                 IsTemplate = s.isTemplate,
                                 CreatedDT = s.createdDT.ToString (),
                                 UpdatedDT = s.updatedDT.ToString ()
                             };

                foreach ( ServiceInfo info in result )
                {
                    // Runs one repository lookup per listed service, matching on the id parsed
                    // back from its string form.
                    var grService = repository.GroupOfServices.FirstOrDefault ( e => e.serviceId == new Guid ( info.Id ) );
                    if ( grService != null )
                        continue;

                    // Argument order must match the grid's column order: Select, Name, Topic,
                    // Version, CreatedDT, UpdatedDT, BaseAddresses, Authoring, IsTemplate, Id.
                    this.dataGridView1.Rows.Add (
                                    false,
                                    info.Name,
                                    info.Topic,
                                    info.Version,
                                    info.CreatedDT,
                                    info.UpdatedDT,
                                    info.BaseAddresses,
                                    info.AuthoringType.ToString (),
                                    info.IsTemplate,
                                    info.Id
                                    );
                }
                // Without Complete the scope is rolled back when the using block disposes it.
                transaction.Complete ();
            }           
        }

        public void LoadServices ()
        {
            LoadServices ( null );
        }

        public void LoadServiceTemplates ()
        {
            LoadServices ( true );
        }

        /// <summary>
        /// Returns without touching the grid only when both arguments are null or empty. Otherwise
        /// it lists services whose name and topic both equal the arguments exactly, and it applies
        /// no group filter.
        /// </summary>
        public void LoadServices ( string name, string topic )
        {
            if ( string.IsNullOrEmpty ( name ) && string.IsNullOrEmpty ( topic ) )
                return;

            this.dataGridView1.Rows.Clear ();
            var repository = ( (LocalRepositorySnapIn)this._view.ScopeNode.SnapIn ).Repository;
            var result = from s in repository.Services
                         where s.name == name && s.topic == topic
                         select new ServiceInfo
                         {
                             Id = s.id.ToString (),
                             Name = s.name,
                             Topic = s.topic,
                             Version = s.version,
                             BaseAddresses = s.baseAddresses,
                             AuthoringType = (AuthoringType)Enum.Parse ( typeof ( AuthoringType ), s.AuthoringTypes.authoringType, true ),
                             IsTemplate = s.isTemplate,
                             CreatedDT = s.createdDT.ToString (),
                             UpdatedDT = s.updatedDT.ToString ()
                         };

            foreach ( ServiceInfo info in result )
            {
                this.dataGridView1.Rows.Add (
                   false,
                   info.Name,
                   info.Topic,
                   info.Version,
                   info.CreatedDT,
                   info.UpdatedDT,
                   info.BaseAddresses,
                   info.AuthoringType.ToString (),
                   info.IsTemplate,
                   info.Id
                );                
            }
        }

        /// <summary>
        /// Lists every service that belongs to no domain or to domainId, and pre-checks those
        /// grouped under domainId.
        /// </summary>
        public void LoadServicesAndSelect ( Guid domainId )
        {
            this.dataGridView1.Rows.Clear ();

            var repository = ( (LocalRepositorySnapIn)this._view.ScopeNode.SnapIn ).Repository;
            using ( var transaction = new TransactionScope () )
            {
                var result = from s in repository.Services 
                             select new ServiceInfo
                             {
                                 Id = s.id.ToString (),
                                 Name = s.name,
                                 Topic = s.topic,
                                 Version = s.version,
                                 BaseAddresses = s.baseAddresses,
                                 AuthoringType = (AuthoringType)Enum.Parse ( typeof ( AuthoringType ), s.AuthoringTypes.authoringType, true ),
                                 IsTemplate = s.isTemplate,
                                 CreatedDT = s.createdDT.ToString (),
                                 UpdatedDT = s.updatedDT.ToString (),
                                 IsSelected = 
                                    ( from p in repository.GroupOfServices
                                      where s.id == p.serviceId && p.appDomainId == domainId
                                      select true ).First () == null ? false : true
                             };

                foreach ( ServiceInfo info in result )
                {
                    // Skips any service that has a group row for a different domain. A service
                    // grouped under both domainId and another domain is therefore also left out.
                    var grService = repository.GroupOfServices.FirstOrDefault ( e => e.serviceId == new Guid ( info.Id )
                                     && e.appDomainId != domainId );
                    if ( grService != null )
                        continue;

                    this.dataGridView1.Rows.Add (
                                    info.IsSelected,
                                    info.Name,
                                    info.Topic,
                                    info.Version,
                                    info.CreatedDT,
                                    info.UpdatedDT,
                                    info.BaseAddresses,
                                    info.AuthoringType.ToString (),
                                    info.IsTemplate,
                                    info.Id
                                    );

                }
            }

            // A descending sort on the checkbox column puts checked rows (true) ahead of unchecked
            // ones (false), so the domain's own services appear at the top.
            this.dataGridView1.Sort ( ColumnSelect, ListSortDirection.Descending );
        }

        /// <summary>
        /// Each assignment raises CellValueChanged, so RaiseEventOnChangeSelect fires once per row.
        /// </summary>
        public void ResetSelectedServices ()
        {
            for ( int i = 0; i < dataGridView1.Rows.Count; i++ )
            {
                dataGridView1.Rows[i].Cells["ColumnSelect"].Value = false;
            }
        }

        /// <summary>
        /// Returns the id strings of checked rows in grid order, in the form the loaders wrote
        /// them; an empty grid gives an empty list.
        /// </summary>
        public List<String> SelectedServices ()
        {
            var ids = new List<String> ();
            for ( int i = 0; i < dataGridView1.Rows.Count; i++ )
            {
                if ( (bool)dataGridView1.Rows[i].Cells[ "ColumnSelect" ].Value == true )
                {
                    var id = (string)dataGridView1.Rows[i].Cells["ColumnId"].Value;
                    ids.Add ( id );
                }
            }
            return ids;
        }

        public event EventHandler RaiseEventOnChangeSelect;

        /// <summary>
        /// Does nothing when there is no current row or its id cell is empty.
        /// </summary>
        public void SelectedService ()
        {
            if (this.dataGridView1.CurrentRow != null && this.dataGridView1.CurrentRow.Cells["ColumnId"].Value != null)
            {
                SelectedService(this.dataGridView1.CurrentRow.Index);
            }
        }


        /// <summary>
        /// Only the upper bound is checked, so the caller must pass a non-negative index.
        /// </summary>
        public void SelectedService ( int index )
        {
            if ( this.dataGridView1.Rows.Count > 0 && index < this.dataGridView1.Rows.Count )
            {
                var id = (string)this.dataGridView1.Rows[index].Cells["ColumnId"].Value;
                if ( this.selectedService == null || string.IsNullOrEmpty(id) || id != Convert.ToString(this.selectedService.id).ToUpper() )
                {
                    var repository = ( (LocalRepositorySnapIn)this._view.ScopeNode.SnapIn ).Repository;
                    var q = from s in repository.Services
                            where s.id == new Guid ( id )
                            select s;
                    // First throws if no stored service has this id. The preview text and workflow
                    // are then replaced with that service's description and xoml.
                    this.selectedService = q.First ();
                    this.textBoxColumnDescription.Text = this.selectedService.description;
                    this.workflowViewPanel1.Xoml = this.selectedService.xoml == null ? null : this.selectedService.xoml.ToString ();
                }
            }            
        }

        /// <summary>
        /// The grid and the Select column are read-only, so the checkbox is toggled here rather
        /// than by the grid's own editing.
        /// </summary>
        private void dataGridView1_MouseClick (object sender, MouseEventArgs e )
        {
            var grid = sender as DataGridView;
            // HitTest gives a RowIndex of -1 for the header and empty space, so only clicks on a
            // data row go further.
            if ( grid.HitTest ( e.X, e.Y ).RowIndex >= 0 )
            {
                SelectedService ();
                // ColumnIndex is the column's Index, not its display position, so 0 is still
                // ColumnSelect after the user reorders columns. With MultiSelect off and
                // FullRowSelect on, SelectedRows[0] is the clicked row.
                if ( grid.HitTest ( e.X, e.Y ).ColumnIndex == 0 )
                {
                    this.dataGridView1.SelectedRows[0].Cells[0].Value = !(bool)this.dataGridView1.SelectedRows[0].Cells[0].Value;
                }
            }            
        }

        /// <summary>
        /// Only changes in column 0, the checkbox, are forwarded, with the grid as sender, whether
        /// they come from a click, from ResetSelectedServices or from other code.
        /// </summary>
        private void dataGridView1_CellValueChanged ( object sender, DataGridViewCellEventArgs e )
        {
            if ( e.ColumnIndex == 0 )
            {
                if ( RaiseEventOnChangeSelect != null )
                    RaiseEventOnChangeSelect ( sender, e );
            }            
        }
    }

 }

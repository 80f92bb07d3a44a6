/*
 * The snap-in: its root node is the application model and its Repository is the console's repository
 * database, on the connection string of the console's settings. A repository folder that is missing or
 * empty is seeded with the data file that ships with the console (Data/LocalRepository.xml).
 */
using System.ComponentModel;
using System.IO;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole
{
    [SnapInSettings("{5C4A8E1B-7D2F-4B6A-9E3C-2F1D0A8B6C47}",
        DisplayName = "Manageable Services",
        Description = "Manages the applications, domains and services of the local repository")]
    public class LocalRepositorySnapIn : SnapIn
    {
        private RepositoryDataContext repository = null;

        public LocalRepositorySnapIn()
        {
            this.RootNode = new ApplicationModelNode();
        }

        public RepositoryDataContext Repository
        {
            get
            {
                if (repository == null)
                {
                    RepositoryDataContext context = new RepositoryDataContext(Properties.Settings.Default.LocalRepositoryConnectionString);
                    Seed(context.Connection.DataSource, context.Connection.Database + ".xml");
                    repository = context;
                }
                return repository;
            }
        }

        private static void Seed(string folder, string fileName)
        {
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length > 0)
                return;
            Directory.CreateDirectory(folder);
            // The data file ships beside the console's assembly (CodeBase: the place it was loaded from, not a shadow copy).
            string data = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(LocalRepositorySnapIn).Assembly.CodeBase).LocalPath), "Data");
            File.Copy(Path.Combine(data, fileName), Path.Combine(folder, fileName));
        }
    }

    [RunInstaller(true)]
    public class InstallUtilSupport : SnapInInstaller
    {
    }
}

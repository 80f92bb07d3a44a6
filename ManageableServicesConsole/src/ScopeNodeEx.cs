/*
 * Scope node base that adds a refresh event preset with an empty handler.
 */
using System;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole
{
    public class ScopeNodeEx : ScopeNode
    {
        public event EventHandler RaiseEventOnRefresh=delegate { };
    }
}

/*
 * Exposes a window title and the collection of loaded tools services for binding by the services
 * window; ToolsServiceApp builds it in OnImportsSatisfied, once MEF has filled its imported
 * services list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORVIVIO.Editor;
using LORVIVIO.ToolsService;

namespace LORVIVIO.ToolsService
{

    class ServicesViewModel : NotifyPropertyChangedBase
    {
        #region Properties
        public String ServiceWindowTitle
        {
            get { return (this._serviceWindowTitle); }
            private set { this.SetProperty(ref this._serviceWindowTitle, value); }
        }
        private String _serviceWindowTitle;

        public ObservableCollection<Contracts.IToolsService> Services
        {
            get { return (this._services); }
            private set { this.SetProperty(ref this._services, value); }
        }
        private ObservableCollection<Contracts.IToolsService> _services;
        #endregion

        #region Constructor(s)
        public ServicesViewModel(IEnumerable<Contracts.IToolsService> services)
        {
            this.ServiceWindowTitle = ToolsService.Resources.StringTable.ServiceWindowTitle;
            // The ObservableCollection constructor copies the given services, so later changes to
            // the source sequence do not show up here.
            this.Services = 
                new ObservableCollection<Contracts.IToolsService>(services);
        }
        #endregion // Constructor(s)
    } // ServicesViewModel
} // LORVIVIO.ToolsService

/*
 * Exposes connection options for a Xamarin.Forms page: account, password, domain and server are
 * read from and written to the settings repository under their property names, and each write
 * re-checks whether Connect may run. The nested command allows Connect only when the SIP account
 * is valid and the device is online. Connectivity changes update the network banner flag, refresh
 * that check and raise ViewModeChanged. Other commands and Clear, Connect and ViewModeChanged just
 * raise events for the page to handle.
 */
using Plugin.Connectivity.Abstractions;
using Plugin.Settings.Abstractions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels.Helpers;
using Valnotec.Libs.ConnectionUtils;
using Xamarin.Forms;

namespace Valnotec.Executables.Clients.MobileUserApp.ViewModels
{
  /// <summary>
  /// ViewModel for the options page
  /// </summary>
  public class OptionsViewModel : INotifyPropertyChanged
  {
    public const string deafultHostName = "ICClient";

    public OptionsViewModel(ISettingsRepository settingsRepository, IConnectivity connectivity)
    {
      this.connectivity = connectivity;
      // The handler keeps ShowNetworkNotAvail and the Connect button's enabled state in step with
      // the device's network status after construction.
      this.connectivity.ConnectivityChanged += ConnectivityConnectivityChanged;
      this.settingsRepository = settingsRepository;

      this.ConnectCommand = new MyConnectCommand(this);

      this.HideAdvancedCommand = new Command(nothing => {
        ShowAdvanced = true;
        ViewModeChanged?.Invoke(this, null);
    });

    this.ShowAdvancedCommand = new Command(nothing => {
        ShowAdvanced = false;
        ViewModeChanged?.Invoke(this, null);
      });

      this.CrashCommand = new Command(nothing => {
        // Dividing by a zero held in a local throws DivideByZeroException each time this command
        // runs.
        var a = 0;
        var b = 10 / a;
      });

      this.ClearCommand = new Command(nothing => { Clear?.Invoke(this, null); });

      ShowAdvanced = true;

      // This sets the initial network state once, since the event only reports later changes.
      this.ShowNetworkNotAvail = !connectivity.IsConnected;

      connectionUtil = new ConnectionUtil();
    }

    public ICommand ShowAdvancedCommand { get; protected set; }
    public ICommand HideAdvancedCommand { get; protected set; }
    public MyConnectCommand ConnectCommand { get; protected set; }
    public ICommand CrashCommand { get; protected set; }
    public ICommand ClearCommand { get; protected set; }

    public event EventHandler Connect;
    public event EventHandler Clear;
    public event EventHandler ViewModeChanged;

    void ConnectivityConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
      // The banner flag is refreshed first so that views reacting to the following notices see the
      // current value.
      ShowNetworkNotAvail = !this.connectivity.IsConnected;

      ConnectCommand.OnCanExecuteChanged();

      ViewModeChanged?.Invoke(this, null);
    }

    object CanConnect()
    {
      return IsValidConnectionOptions;
    }

    public bool IsNetworkConnected => connectivity.IsConnected;

    public bool ShowNetworkNotAvail
    {
      get { return showNetworkNotAvail; }
      set
      {
        showNetworkNotAvail = value;
        OnPropertyChanged();
      }
    }

    public bool ShowAdvanced
    {
      get { return showAdvanced; }
      set
      {
        showAdvanced = value;
        OnPropertyChanged();
      }
    }

    public bool HideAdvanced
    {
      // HideAdvanced shares the showAdvanced field with ShowAdvanced and is always its negation;
      // each setter raises a change notice only for its own name.
      get { return !showAdvanced; }
      set
      {
        showAdvanced = !value;
        OnPropertyChanged();
      }
    }

    private ISettingsRepository settingsRepository;
    private IConnectivity connectivity;
    private bool showAdvanced;
    private bool showNetworkNotAvail;
    private ConnectionUtil connectionUtil;

    public string SfbAccount
    {
      // Each setting is stored under its own property name as the key, so SfbAccount reads and
      // writes the "SfbAccount" entry.
      get { return settingsRepository.Get(nameof(SfbAccount)); }
      set
      {
        // The value is stored before CanExecuteChanged fires, so CanExecute already validates the
        // new value.
        settingsRepository.Set(value, nameof(SfbAccount));
        ConnectCommand.OnCanExecuteChanged();
        OnPropertyChanged();
      }
    }

    public string Password
    {
      get { return settingsRepository.Get(nameof(Password)); }
      set
      {
        settingsRepository.Set(value, nameof(Password));
        ConnectCommand.OnCanExecuteChanged();
        OnPropertyChanged();
      }
    }

    public string DomainAccount
    {
      get { return settingsRepository.Get(nameof(DomainAccount)); }
      set
      {
        settingsRepository.Set(value, nameof(DomainAccount));
        ConnectCommand.OnCanExecuteChanged();
        OnPropertyChanged();
      }
    }

    public string Server
    {
      get { return settingsRepository.Get(nameof(Server)); }
      set
      {
        settingsRepository.Set(value, nameof(Server));
        ConnectCommand.OnCanExecuteChanged();
        OnPropertyChanged();
      }
    }

    public string Version
    {
      get
      {
        var t = typeof(OptionsViewModel);
        var asmb = new AssemblyName(t.GetTypeInfo().Assembly.FullName);
        return asmb.Version.ToString();
      }
    }

    /// <summary>
    /// Check if can Connect
    /// </summary>
    public bool IsValidConnectionOptions
    {
      get
      {

        // An account that fails the SIP address check makes the options invalid, which disables
        // ConnectCommand through CanExecute.
        if (!SipAddressValidatorBehavior.IsValid(this.SfbAccount))
          return false;

        if (string.IsNullOrEmpty(this.Server) && !string.IsNullOrEmpty(this.SfbAccount))
          return true;

        if (!connectionUtil.IsURL(this.Server))
          return true;

        return true;
      }
    }

    public string AccountName
    {
      get
      {
        if (!String.IsNullOrWhiteSpace(DomainAccount))
          return DomainAccount;

        return SfbAccount;
      }
    }

    public string Url
    {
      // The URL is recomputed by connectionUtil from Server and SfbAccount on every read, with
      // nothing cached.
      get { return connectionUtil.Eval(Server, SfbAccount); }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(
      [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
      if (PropertyChanged != null)
        PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class MyConnectCommand : ICommand
    {
      private OptionsViewModel vm;

      public MyConnectCommand(OptionsViewModel vm)
      {
        this.vm = vm;
      }

      public bool CanExecute(object parameter)
      {
        // Both conditions are read live on each call, so callers must raise OnCanExecuteChanged
        // after any change to settings or connectivity.
        return vm.IsValidConnectionOptions && vm.connectivity.IsConnected;
      }

      public event EventHandler CanExecuteChanged;

      public void Execute(object parameter)
      {
        // The command object, not the view model, is passed as the sender of Connect.
        vm.Connect?.Invoke(this, null);
      }

      public void OnCanExecuteChanged()
      {
        if (CanExecuteChanged != null)
          CanExecuteChanged(this, EventArgs.Empty);
      }
    }

  }
}

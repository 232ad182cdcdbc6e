/*
 * Holds the portal address and account that the page reads when it reloads. Turns reported
 * failures and taps on the options command into events for subscribers. Each event is raised with
 * null arguments, and nothing happens when no one is subscribed.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Valnotec.Executables.Clients.MobileUserApp.ViewModels
{
  /// <summary>
  /// ViewModel for the portal page
  /// </summary>
  public class MainViewModel
  {
    public MainViewModel()
    {
      // The command's parameter is ignored, so any binding parameter gives the same OptionSelected
      // event.
      this.OptionsCommand = new Command(nothing => { OptionSelected?.Invoke(this, null); });
    }

    public ICommand OptionsCommand { get; protected set; }

    public event EventHandler OptionSelected;
    public event EventHandler AuthFailed;
    public event EventHandler ConnectFailed;
    public event EventHandler BadCertificate;

    public string Url { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }

    public void OnAuthFailed()
    {
      AuthFailed?.Invoke(this, null);
    }

    public void OnConnectFailed()
    {
      ConnectFailed?.Invoke(this, null);
    }

    public void OnBadCertificate()
    {
      BadCertificate?.Invoke(this, null);
    }
  }
}

/*
 * Stores an activation key in the shared setup model and asks the licence logic whether that setup
 * now holds a valid licence. Online and offline activation both write the key into SetupDM and set
 * its Offline flag before the shared Validate step runs. Offline activation also writes the
 * computer key. The check therefore always sees the mode chosen by the call that started it.
 */
using BL;
using DM;

namespace VM
{
  public interface ILicenseWizard_VM
  {
    string ActivationKey { get; }

    bool IsLicenseValid { get; }

    /// <summary>
    /// Online activation of the key.
    /// </summary>
    void ValidateLicense(string _activation_key);

    /// <summary>
    /// Offline activation, with the key the licence server issued for this computer.
    /// </summary>
    void SetAndValidateLicense(string _activation_key, string _computer_key);
  }

  public class LicenseWizard_VM : ViewModelBase, ILicenseWizard_VM
  {
    private readonly SetupDM mSetupDM;
    private readonly LicenseBL mLicenseBL;
    /// <summary>
    /// Result of the last validation; it stays false until one of the two activation methods has
    /// run.
    /// </summary>
    private bool mIsLicenseValid;

    public LicenseWizard_VM(SetupDM _setup_dm, LicenseBL _license_bl)
    {
      mSetupDM = _setup_dm;
      mLicenseBL = _license_bl;
    }

    public string ActivationKey
    {
      get { return mSetupDM.ActivationKey; }
    }

    public bool IsLicenseValid
    {
      get { return mIsLicenseValid; }
      private set { SetField(ref mIsLicenseValid, value); }
    }

    public void ValidateLicense(string _activation_key)
    {
      mSetupDM.ActivationKey = _activation_key;
      mSetupDM.Offline = false;
      Validate();
    }

    public void SetAndValidateLicense(string _activation_key, string _computer_key)
    {
      mSetupDM.ActivationKey = _activation_key;
      mSetupDM.ComputerKey = _computer_key;
      mSetupDM.Offline = true;
      Validate();
    }

    private void Validate()
    {
      IsLicenseValid = mLicenseBL.IsLicenseValid(mSetupDM);
      // ActivationKey has no setter of its own and reads straight from SetupDM, so its change is
      // announced here after every validation.
      NotifyPropertyChanged(nameof(ActivationKey));
    }
  }
}

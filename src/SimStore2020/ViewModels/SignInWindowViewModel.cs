/*
 * Drives the sign-in window: it validates the typed email and password, signs in through a
 * GSRequest, copies the returned account into the shared UserDataDto, then asks for an ID token
 * and stores it there too. Calls run in that order because the token request targets the user ID
 * the sign-in wrote. Errors surface as GeneralErrorText, and ProcessEndEvent tells the window the
 * flow is over.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Gigya.Socialize.SDK;
using ZalrevelUserControlsPublic.Tools;
using SimStore.Properties;
using SimStore.SimStore2020.Dtos;
using SimStore.SimStore2020.Resources;

namespace SimStore.SimStore2020.ViewModels
{
  public class SignInWindowViewModel : PropertyChangedBase
  {
    public event ProcessEndDelegate ProcessEndEvent;

    private string _apiKey;
    private UserDataDto _userDataDto;

    private string _emailAddress;
    public string EmailAddress {
      get { return _emailAddress;}
      set
      {
        _emailAddress = value;
        // The first assignment marks the field dirty, so the error label stays hidden until the
        // user has typed something.
        if (!_isEmailAddressDirty)
        {
          _isEmailAddressDirty = true;
        }
        // Both computed properties depend on the email, so their bindings are refreshed here.
        NotifyPropertyChanged("IsEmailErrorLabelVisible");
        NotifyPropertyChanged("IsSignInButtonEnabled");
      }
    }

    private string _password;
    public string Password {
      get { return _password;}
      set
      {
        _password = value;
        NotifyPropertyChanged("IsSignInButtonEnabled");
      }
    }

    private string _generalErrorText;
    public string GeneralErrorText
    {
      get { return _generalErrorText; }
      private set
      {
        _generalErrorText = value;
        NotifyPropertyChanged("GeneralErrorText");
      }
    }

    private bool _isEmailAddressDirty;
    public bool IsEmailErrorLabelVisible => !IsValidEmailAddress() && _isEmailAddressDirty; 
    public bool IsSignInButtonEnabled => IsValidEmailAddress() && !string.IsNullOrEmpty(Password);

    /// <summary>
    /// Each read builds a fresh command instance.
    /// </summary>
    public RelayCommand SignInCommand => new RelayCommand(x => StartSignInProcess());

    public RelayCommand OpenScenarioCloudLoginFromBrowserCommand =>  new RelayCommand(
      x =>
      {
        try
        {
          // Process.Start returns null when a running browser took the page, which is a success
          // too; only an exception shows the URL to the user.
          System.Diagnostics.Process.Start(x.ToString())?.Dispose();
        }
        catch (Exception)
        {
          GeneralErrorText = $"{SignInWindowTexts.CannotOpenBrowserErrorText}: {x}";
        }
      });

    public SignInWindowViewModel(string apiKey, UserDataDto userDataDto)
    {
      _apiKey = apiKey;
      _userDataDto = userDataDto;
    }

    public void HandleEnterKeyPress()
    {
      if (IsSignInButtonEnabled)
      {
        StartSignInProcess();
      }
    }

    private void StartSignInProcess()
    {
      try
      {
        // A failed sign-in has already set its own error text, so it returns without raising
        // ProcessEndEvent.
        var isSignInSuccessful = SignIn();
        if (!isSignInSuccessful)
          return;
        
        var isIdTokenReceived = RequestIdToken();
        // A missing token only sets the generic error; ProcessEndEvent is raised either way once
        // sign-in succeeded.
        if (!isIdTokenReceived)
          GeneralErrorText = SignInWindowTexts.UndefinedErrorText;
      
        ProcessEndEvent?.Invoke();
      }
      catch (Exception)
      {
        GeneralErrorText = SignInWindowTexts.UndefinedErrorText;
      }
    }

    private bool SignIn()
    {
      // Clears any earlier message so a retry does not show stale text.
      GeneralErrorText = string.Empty;

      var request = GenerateBasicGsRequest(Constants.GIGYA_ACCOUNT_LOGIN_METHOD_NAME);
      request.SetParam(Constants.LOGIN_ID_PARAM_NAME, EmailAddress);
      request.SetParam(Constants.PASSWORD_PARAM_NAME, Password);
      var response = request.Send();
      var responseCode = response.GetErrorCode();
      // Error code 0 is success; 403042 and 500 map to credential and connection messages, and any
      // other code to the generic one.
      switch (responseCode)
      {
        case 0:
          var data = response.GetData<AccountDto>();
          SetUserData(data);
          return true;
        case 403042:
          GeneralErrorText = SignInWindowTexts.InvalidCredentialsText;
          break;
        case 500:
          GeneralErrorText = SignInWindowTexts.ConnectionFailedErrorText;
          break;
        default:
          GeneralErrorText = SignInWindowTexts.UndefinedErrorText;
          break;
      }

      return false;
    }

    private bool RequestIdToken()
    {
      var request = GenerateBasicGsRequest(Constants.GIGYA_GET_JWT_METHOD_NAME);
      // Relies on SignIn having filled sub, and writes the token into the same shared DTO.
      request.SetParam(Constants.TARGET_UID_PARAM_NAME, _userDataDto.sub);
      request.SetParam(Constants.EXPIRATION_PARAM_NAME, Constants.GIGYA_JWT_EXPIRATION_SEC);
      request.SetParam(Constants.USER_KEY_PARAM_NAME, Constants.USER_KEY);

      var response = request.Send();
      if (response.GetErrorCode() == 0)
      {
        var data = response.GetData();
        _userDataDto.expirationToken = data.GetString(Constants.ID_TOKEN_PROPERTY_NAME).ToString();
        return true;
      }
      
      return false;
    }

    private GSRequest GenerateBasicGsRequest(string loginMethod)
    {
      // Every request shares the API key, secret, user key and regional domain; only the method
      // name varies.
      return new GSRequest(_apiKey, Constants.GIGYA_SECRET_KEY, loginMethod, null, true, Constants.USER_KEY)
      {
        APIDomain = Constants.GIGYA_EU_API_DOMAIN
      };
    }

    private void SetUserData(AccountDto data)
    {
      // Copies UID and profile name and email into the shared DTO, overwriting whatever it held.
      _userDataDto.sub = data.UID;
      _userDataDto.email = data.profile.email;
      _userDataDto.given_name = data.profile.firstName;
      _userDataDto.family_name = data.profile.lastName;
    }

    private bool IsValidEmailAddress()
    {
      // Use IdnMapping class to convert Unicode domain names
      string DomainMapper(Match match)
      {
        // IdnMapping is where the IDN punycode conversion happens
        var idn = new IdnMapping();
        // Use the GetAscii method of the IdnMapping class to convert the whole domain name
        string domainName = idn.GetAscii(match.Groups[2].Value);

        return match.Groups[1].Value + domainName;
      }

      var emailString = EmailAddress;
      if( string.IsNullOrWhiteSpace(emailString) ) return false;

      // Use IdnMapping class to convert international domain part of email
      try 
      {
        // Timeouts and ArgumentException from an invalid domain label both count as an invalid
        // address.
        emailString = Regex.Replace(emailString, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
      }
      catch( RegexMatchTimeoutException ) 
      {
        return false;
      }
      catch( ArgumentException )
      {
        return false;
      }
      
      // Return true if stg is in valid email format
      try
      {
        return Regex.IsMatch(emailString, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
      }
      catch( RegexMatchTimeoutException )
      {
        return false;
      }

    }
  }
}

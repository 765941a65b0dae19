/*
 * Drives the sign-in view model against a local accounts file. A listed account signs in and fills
 * the user record, a wrong password shows an error, and a malformed email keeps the button
 * disabled.
 */
using System.IO;
using SimStore.SimStore2020;
using SimStore.SimStore2020.Dtos;
using SimStore.SimStore2020.Resources;
using SimStore.SimStore2020.ViewModels;
using Xunit;

namespace SimStore.Tests
{
    public class SignInTests
    {
        private readonly UserDataDto user = new UserDataDto();
        private readonly SignInWindowViewModel viewModel;
        private bool ended;

        public SignInTests()
        {
            TestEnv.Init();
            // xUnit builds a new instance per test, so each test starts with this one account in
            // the file and ended set to false.
            File.WriteAllText(TestEnv.AccountsFile,
                "[{\"email\":\"ann@clinic.test\",\"password\":\"secret\",\"UID\":\"uid-ann\",\"firstName\":\"Ann\",\"lastName\":\"Lee\"}]");
            viewModel = new SignInWindowViewModel("", user);
            viewModel.ProcessEndEvent += () => ended = true;
        }

        [Fact]
        public void AListedAccountFillsTheUserAndItsToken()
        {
            viewModel.EmailAddress = "ann@clinic.test";
            viewModel.Password = "secret";
            Assert.True(viewModel.IsSignInButtonEnabled);

            // Pressing Enter while the button is enabled signs in and raises ProcessEndEvent.
            viewModel.HandleEnterKeyPress();

            Assert.True(ended);
            Assert.True(user.IsAllValueGiven());
            // The name joins firstName and lastName with a space, and sub takes the account's UID.
            Assert.Equal("Ann Lee", user.name);
            Assert.Equal("uid-ann", user.sub);
            var login = new Login();
            login.ParseIdToken(user.expirationToken);
            // Parsing the token back yields the same UID, so the token carries the user's
            // identifier.
            Assert.Equal("uid-ann", login.GetUserIdentifier());
        }

        [Fact]
        public void AWrongPasswordShowsTheInvalidCredentialsText()
        {
            viewModel.EmailAddress = "ann@clinic.test";
            viewModel.Password = "wrong";

            viewModel.SignInCommand.Execute(null);

            Assert.False(ended);
            Assert.Equal(SignInWindowTexts.InvalidCredentialsText, viewModel.GeneralErrorText);
            // A failed sign-in keeps the window open and leaves the user record without a token.
            Assert.Null(user.expirationToken);
        }

        [Fact]
        public void AnInvalidEmailKeepsTheButtonDisabled()
        {
            Assert.False(viewModel.IsEmailErrorLabelVisible);
            // The view model rejects this address. Its error label stays hidden until an address
            // is entered, and Enter does nothing while the button is disabled.
            viewModel.EmailAddress = "ann@clinic";
            viewModel.Password = "secret";

            Assert.False(viewModel.IsSignInButtonEnabled);
            Assert.True(viewModel.IsEmailErrorLabelVisible);
            viewModel.HandleEnterKeyPress();
            Assert.False(ended);
        }
    }
}

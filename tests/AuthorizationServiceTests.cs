/*
 * Drives the AuthorizationService singleton through sign-in, registration, address checks, licence
 * requests and removal of old keys, then checks its ErrorCode, LoggedUser and ProductLicense. Each
 * test gets a service bound to the freshly loaded sample product, because HostTestBase has already
 * reset the registry, the params file and the singletons. Most assertions read results right after
 * the call, which relies on UserOperations answering through its Done callbacks before it returns.
 * Only the old-key test waits in a loop, because that removal may finish later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using InstGlobal;
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using Xunit;

namespace InstHostWpf.Tests
{
    /// <summary>
    /// Sign-in, registration and the licence request, against the local account stand-in and the
    /// licence server that refuses.
    /// </summary>
    public class AuthorizationServiceTests : HostTestBase
    {
        private readonly AuthorizationService service;

        public AuthorizationServiceTests()
        {
            service = AuthorizationService.GetInstance();
            // CurrentProduct has to be set before any call. The saved login is later read back
            // under this product's manufacturer, locale and name.
            service.CurrentProduct = Load(new TestProcessor()).product;
        }

        private static User NewUser()
        {
            // A GUID login cannot clash with accounts left in the account file by earlier runs,
            // since Reset does not clear that file. The empty Password leaves the password for
            // registration to generate.
            return new User { Login = Guid.NewGuid().ToString("N") + "@example.com", Password = string.Empty };
        }

        [Fact]
        public void WrongCredentialsLeaveNoUser()
        {
            // This login is never registered, so no stored hash is found and the password is never
            // compared.
            service.Authorize(new User { Login = "nobody@example.com", Password = "wrong" });

            Assert.Equal(ErrCode.WrongCredentials, service.ErrorCode);
            Assert.Null(service.LoggedUser);
        }

        [Fact]
        public void RegistrationSignsInAndSavesLoginOnce()
        {
            var user = NewUser();

            service.Registration(user);

            Assert.Equal(ErrCode.None, service.ErrorCode);
            Assert.Same(user, service.LoggedUser);
            // Registration is expected to save the login and its hash in the registry under the
            // product key, which Reset deletes again.
            var saved = UserAuthInfo.GetAuthInfoFromRegistry("SampleSoft", "ru", "Sample Notes");
            Assert.Equal(user.Login, saved.Login);
            Assert.False(string.IsNullOrEmpty(saved.PasswordHash));

            // Passing only the saved hash with no Password makes GetUser compare the stored hash
            // directly instead of hashing a password.
            service.Authorize(new User { Login = saved.Login, PasswordHash = saved.PasswordHash });
            Assert.Equal(ErrCode.None, service.ErrorCode);

            // A new User object with the same login still collides, because the check is done by
            // login in the account file.
            service.Registration(new User { Login = user.Login, Password = string.Empty });
            Assert.Equal(ErrCode.UserAlreadyExists, service.ErrorCode);
        }

        [Fact]
        public void MalformedAddressIsRefused()
        {
            Assert.False(service.IsCorrectEmail("no address"));
            Assert.True(service.IsCorrectEmail("user@example.com"));
        }

        [Fact]
        public void LicenceRequestRunsHardwareIdAndIsRefused()
        {
            // HidGenPath builds its folder with backslashes; only when they are separators is the
            // folder that GetLicense deletes afterwards not the temp folder itself.
            Assert.NotEqual(Path.GetTempPath().TrimEnd('/', '\\'), Path.GetDirectoryName(Path.GetTempPath() + @"\EFS_Software\hidgen.exe"));
            // Nothing has been signed in since the reset, so there is no LoggedUser to ask for a
            // licence.
            Assert.False(service.GetLicense());
            service.Registration(NewUser());

            // GetLicense returns true once the request has run even though the licence is refused.
            // The refusal shows only in ErrorCode and in a null ProductLicense.
            Assert.True(service.GetLicense());

            Assert.Equal(ErrCode.CannotActivateThisHardware, service.ErrorCode);
            Assert.Null(service.ProductLicense);
        }

        [Fact]
        public void SignInRemovesKeysOfOtherVersionsWhenAsked()
        {
            var oldFolder = Path.Combine(WorkFolder, "old");
            Directory.CreateDirectory(oldFolder);
            File.WriteAllText(Path.Combine(oldFolder, "license1.key"), "key");
            File.WriteAllText(Path.Combine(oldFolder, "readme.txt"), "text");
            // Version 1.1.0 differs from the sample's own version, so it is listed as another
            // installed version whose key file can be taken.
            Register("1.1.0", oldFolder, SampleBuildDate);
            // The constructor loaded before this registration existed, so the singletons are reset
            // and loaded again to see it.
            ResetSingletons();
            var loader = Load(new TestProcessor());
            var signIn = AuthorizationService.GetInstance();
            signIn.CurrentProduct = loader.product;
            // TAKE_OLD_KEY must be set before registration, because the sign-in that follows is
            // what removes the old key files.
            loader.product.AddCustomParam(ProductDescCustomParams.TAKE_OLD_KEY, "true");

            signIn.Registration(NewUser());

            // The removal may finish after Registration returns, so the test waits up to 100 tries
            // of 50 ms, about 5 seconds.
            for (var i = 0; i < 100 && File.Exists(Path.Combine(oldFolder, "license1.key")); i++)
                Thread.Sleep(50);
            // readme.txt must survive, showing that only the key files go and not the whole
            // folder.
            Assert.Equal(new[] { "readme.txt" }, Directory.GetFiles(oldFolder).Select(Path.GetFileName));
        }
    }
}

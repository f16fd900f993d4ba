using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using pelvatra.Core.Services.Application;
using pelvatra.Core.Services.Auth;
using pelvatra.Core.Services.Database;
using pelvatra.Core.Services.Database.Data;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.Utils;
using pelvatra.Windows.Services;
using PelvatraCloud;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class CloudTests : IDisposable
    {
        readonly TestPlatform platform = new TestPlatform();
        readonly CloudServer cloud = new CloudServer();

        public CloudTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            cloud.Start(port);

            Mvx.RegisterType<ICrypto, WinCrypto>();
            Mvx.RegisterSingleton<IApplicationInfoService>(DispatchProxy.Create<IApplicationInfoService, Version>());
            typeof(App).Assembly.CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            Mvx.Resolve<IAppParamsService>().SaveParameters(serverAddress: cloud.Address);
            Mvx.Resolve<IDeviceRegistrationService>().Init();
            Until(() => Mvx.Resolve<IDataStore>().Find<DeviceCredentials>(d => d.Server == cloud.Address).Count > 0);
        }

        public void Dispose()
        {
            cloud.Stop();
        }

        // The program's version, which NetworkService puts in its User-Agent.
        public class Version : TestPlatform.Idle
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.Name == "GetVersion" ? "2.0" : base.Invoke(method, args);
            }
        }

        static void Until(Func<bool> done, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Task.Delay(100).Wait();
            }
        }

        [Fact]
        public async Task SignUpSignInAndLogOut()
        {
            var users = Mvx.Resolve<IUserService>();
            var user = new User { Email = "ann@example.org", FirstName = "Ann", LastName = "Lee", AgreesPrivacy = true };
            user.EncryptPassword("secret1");

            Assert.True((await users.SignUpAsync(user)).IsOk);
            Assert.False(users.IsUserActivated);
            Assert.False((await users.SignUpAsync(user)).IsOk);

            users.LogOut();
            Assert.False(users.IsLoggedIn);
            var refused = await users.SignInAsync("ann@example.org", "wrong");
            Assert.False(refused.IsAuthorized);
            Assert.False(users.IsLoggedIn);

            Assert.True((await users.SignInAsync("ann@example.org", "secret1")).IsOk);
            Assert.Equal("Ann", users.CurrentUser.FirstName);
            users.LogOut();
            Assert.False(users.IsLoggedIn);
        }

        [Fact]
        public async Task AnonymousAccountGetsScanLimit()
        {
            var users = Mvx.Resolve<IUserService>();
            Assert.True((await users.SignUpAnonymous()).IsOk);
            Assert.True(users.IsUserAnonymous);
            Assert.True(users.CanUseAnonymousAccount());
            Assert.True((await users.UpdateUserInfoAsync()).IsOk);
            users.LogOut();
            Assert.False(users.CanUseAnonymousAccount());
        }
    }
}

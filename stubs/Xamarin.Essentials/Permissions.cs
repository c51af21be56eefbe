// Stand-in for Xamarin.Essentials' Permissions (a device stand-in): the camera is granted unless MIRIRO_CAMERA=denied.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        /// <summary>
        /// No one is asked: the answer is the device's setting.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
        }

        public class Camera : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync()
                => Task.FromResult(string.Equals(Environment.GetEnvironmentVariable("MIRIRO_CAMERA"), "denied", StringComparison.OrdinalIgnoreCase)
                    ? PermissionStatus.Denied
                    : PermissionStatus.Granted);
        }
    }
}

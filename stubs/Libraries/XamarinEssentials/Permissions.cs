// Stands in for Xamarin.Essentials' Permissions (the Xamarin.Essentials package). There is no permission prompt
// here: it prints what the app asks for and answers that the permission is granted.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            Console.WriteLine("Permissions: check " + typeof(TPermission).Name);
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            Console.WriteLine("Permissions: request " + typeof(TPermission).Name);
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}

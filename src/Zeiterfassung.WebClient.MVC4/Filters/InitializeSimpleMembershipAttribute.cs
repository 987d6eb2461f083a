/*
 * Action filter that, on the first filtered action in an application domain, switches off Entity
 * Framework's database initializer for UsersContext.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading;
using System.Web.Mvc;
using Zeiterfassung.WebClient.MVC4.Models;

namespace Zeiterfassung.WebClient.MVC4.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class InitializeSimpleMembershipAttribute : ActionFilterAttribute
    {
        private static SimpleMembershipInitializer _initializer;
        private static object _initializerLock = new object();
        private static bool _isInitialized;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {            
                // The flag and the lock make the initializer's constructor run only once, even
                // when requests arrive at the same time.
                LazyInitializer.EnsureInitialized(ref _initializer, ref _isInitialized, ref _initializerLock);
            
        }

        private class SimpleMembershipInitializer
        {
            public SimpleMembershipInitializer()
            {
                // With a null initializer, Entity Framework neither creates nor changes the
                // UsersContext database.
                Database.SetInitializer<UsersContext>(null);
            }
        }
    }
}

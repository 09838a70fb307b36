/*
 * Base for services that can be bound: OnCreate makes a plain Binder and OnBind returns it, so a
 * binding client gets a handle with no custom methods.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace mindfullness.src.Services {

    public class BaseService : Service{
        Binder _binder;

        public BaseService() { }
        public BaseService(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnCreate() {
            base.OnCreate();
            _binder = new Binder();
        }

        public override IBinder OnBind(Intent intent) => _binder;
    }
}

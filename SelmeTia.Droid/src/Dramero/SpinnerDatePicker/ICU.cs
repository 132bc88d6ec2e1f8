/*
 * Exposes a Java class to .NET through JNI. Constructing the managed peer creates the matching
 * Java object, and a static call passes a string pattern to Java and returns a char array. Every
 * JNI call goes through the shared static _members table, which finds the Java class and its
 * methods by name and signature. The class_ref, ThresholdClass and ThresholdType members give the
 * runtime the Java class handle and the managed type it needs to dispatch calls.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Dramero.SpinnerDatePicker {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.dramero.spinnerdatepicker']/class[@name='ICU']"
	[global::Android.Runtime.Register ("com/dramero/spinnerdatepicker/ICU", DoNotGenerateAcw=true)]
	public class ICU : global::Java.Lang.Object {

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode",
		    Justification = "https://github.com/dotnet/android/pull/9587#issuecomment-2270083319")]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode",
		    Justification = "https://github.com/dotnet/android/pull/9587#issuecomment-2270083319")]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference, and transfer decides whether this peer takes ownership
		/// of the handle.
		/// </summary>
		protected ICU (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.dramero.spinnerdatepicker']/class[@name='ICU']/constructor[@name='ICU' and count(parameter)=0]"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode",
			Justification = "https://github.com/dotnet/android/pull/9587#issuecomment-2270083319")]
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe ICU () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already set when a Java object is already bound to this peer, so no
			// second instance is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				JniObjectReference o;
				JniArgumentValue* __args = null;
				// The Java object is allocated with the no-argument constructor signature "()V".
				// SetHandle must run before FinishCreateInstance so the peer holds the new
				// reference when construction completes.
				o = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), __args);
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.dramero.spinnerdatepicker']/class[@name='ICU']/method[@name='getDateFormatOrder' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode",
			Justification = "https://github.com/dotnet/android/pull/9587#issuecomment-2270083319")]
		[global::Android.Runtime.Register ("getDateFormatOrder", "(Ljava/lang/String;)[C", "")]
		public static unsafe char[] GetDateFormatOrder (string? pattern)
		{
			const string __id = "getDateFormatOrder.(Ljava/lang/String;)[C";
			// The Java string is a local reference, and the finally block deletes it even when the
			// call throws.
			IntPtr native_pattern = JNIEnv.NewString (pattern);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_pattern);
				// Calls the static Java method by name and JNI signature, which yields a local
				// reference to a Java char[].
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// Converts that array into a managed char[], passing ownership of the local
				// reference to the conversion.
				return (char[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (char));
			} finally {
				JNIEnv.DeleteLocalRef (native_pattern);
			}
		}

		/// <summary>
		/// Binds the Java class name to this managed type, and every member above resolves its
		/// class or methods through it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/dramero/spinnerdatepicker/ICU", typeof (ICU));
	}
}

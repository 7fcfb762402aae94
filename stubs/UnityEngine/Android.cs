// Stand-in for Unity's Android bridge (AndroidJavaObject/AndroidJavaClass, AndroidJNI,
// AndroidJNIHelper). This is not Android: objects can be made, and every Java call does nothing
// and answers the type's default (null, 0), so the game takes its non-Android path.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public T Get<T>(string fieldName) => default;
        public T GetStatic<T>(string fieldName) => default;
        public void Dispose() { }
        public override string ToString() => className + " (not available on this platform)";
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static string GetStaticStringField(IntPtr clazz, IntPtr fieldID) => null;
    }

    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }
}

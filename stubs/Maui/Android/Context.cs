// Stand-in for Android (Android.Content): the app only declares a field of this type.
namespace Android.Content;

public abstract class Context { }

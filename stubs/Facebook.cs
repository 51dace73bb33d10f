// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity). WheelDrive_HN only imports the
// namespace; this one marker type lets that using compile. Nothing of the SDK is called.
namespace Facebook.Unity
{
    public static class FB
    {
    }
}

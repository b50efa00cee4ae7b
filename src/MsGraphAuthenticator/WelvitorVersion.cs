/// <summary>
/// Version numbers as ints and strings; MAJOR selects the registry and cache folders, and STRING is
/// sent as the MSAL client version.
/// </summary>
class WelvitorVersion
{
    public const int MAJOR = 13;
    public const int MINOR = 26;
    public const int PATCH = 3;
    public const int BUILD = 505;
    public const string MAJOR_STRING = "13";
    public const string MINOR_STRING = "26";
    public const string PATCH_STRING = "3";
    public const string BUILD_STRING = "505";
    public const string STRING = "13.26.3.505";
}

using System;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Creates the Office applications the commands drive. With ignoreLoadError a failure to
    /// reach the application gives null (the caller goes another way); without it, it is thrown.
    /// </summary>
    public static class WIntegratedAppFactory
    {
        public static WWordApplication CreateWordApplication(bool ignoreLoadError) =>
            Create(() => new WWordApplication(), "winword", ignoreLoadError);

        public static WPowerPointApplication CreatePowerPointApplication(bool ignoreLoadError) =>
            Create(() => new WPowerPointApplication(), "powerpnt", ignoreLoadError);

        /// <summary>
        /// The application of the program name ("winword", "excel", "powerpnt", "visio", in any
        /// case); null for any other program.
        /// </summary>
        public static IWOfficeApplication CreateOfficeApplicationByName(string name, bool ignoreLoadError)
        {
            switch (name?.ToLowerInvariant())
            {
                case "winword":
                    return CreateWordApplication(ignoreLoadError);
                case "excel":
                    return Create(() => new WExcelApplication(), name, ignoreLoadError);
                case "powerpnt":
                    return CreatePowerPointApplication(ignoreLoadError);
                case "visio":
                    return Create(() => new WVisioApplication(), name, ignoreLoadError);
                default:
                    Log.Debug($"no Office application for {name}");
                    return null;
            }
        }

        private static T Create<T>(Func<T> create, string name, bool ignoreLoadError) where T : class
        {
            try
            {
                return create();
            }
            catch (Exception ex) when (ignoreLoadError)
            {
                Log.Warn($"cannot start {name}: {ex.Message}");
                return null;
            }
        }
    }
}

using System.Windows.Forms;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// A picker that lets the user choose a location to save into.
    /// </summary>
    public interface IWPicker
    {
        WPickerData.WAllowedSaveLocationSelectionTypes AllowedSaveLocationSelectionTypes { get; set; }
    }

    /// <summary>
    /// The save picker as a plug-in or another caller outside the commands shows it: it runs modal,
    /// reports where the new document goes, its profile and the chosen action; a session that runs
    /// out raises PickerAuthRequired.
    /// </summary>
    public interface IWNewProfilePicker
    {
        DialogResult ShowModal();

        DialogResult ShowModal(IWin32Window owner);

        string UrlRoute { get; set; }

        string Caption { get; set; }

        WPickerData.WSaveTypeFilters TypeFilters { get; set; }

        uint SelectedTypeFilterIndex { get; set; }

        string StartingLocation { get; set; }

        bool OfflineMode { get; set; }

        bool ProgressivePageLoading { get; set; }

        string FileNameWithoutExtension { set; }

        string OriginalDocumentID { get; set; }

        void SetAction(WPickerData.WAction wAction);

        void SetActions(WPickerData.WActions wActions, bool compactView);

        string StartingProfileAsJson { get; set; }

        WPickerData.WObject SaveLocation { get; }

        WPickerData.WObject NewDocument { get; }

        WPickerData.WObjectPermissions NewDocumentPermissions { get; }

        WPickerData.WAction SelectedAction { get; }

        string FileName { get; }

        event WAuthRequiredEventHandler PickerAuthRequired;
    }

    /// <summary>
    /// The new-version picker as a plug-in or another caller outside the commands shows it: it
    /// runs modal and reports the profile of the new version.
    /// </summary>
    public interface IWNewVersionPicker
    {
        DialogResult ShowModal();

        DialogResult ShowModal(IWin32Window owner);

        string UrlRoute { get; set; }

        string Caption { get; set; }

        WPickerData.WSaveTypeFilters TypeFilters { get; set; }

        uint SelectedTypeFilterIndex { get; set; }

        bool OfflineMode { get; set; }

        string OriginalDocumentID { get; set; }

        string StartingProfileAsJson { get; set; }

        WPickerData.WObject NewVersionDocument { get; }

        event WAuthRequiredEventHandler PickerAuthRequired;
    }
}

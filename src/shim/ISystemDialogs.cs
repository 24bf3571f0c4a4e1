/*
 * Declares the platform dialog calls: message box, file open, file save and folder pick, each
 * reporting a UIResult and handing chosen paths back through nullable out parameters.
 */
using zentaLio.bean;

namespace zentaLio.shim;
public interface ISystemDialogs {
    UIResult MsgBox(
        string title,
        string message,
        MsgBoxButtonStyles button = MsgBoxButtonStyles.OK,
        MsgBoxIconStyles icon = MsgBoxIconStyles.Information);

    UIResult OpenFiles(
        string title,
        bool multipleEnabled,
        string[] fileTypes,
        out string[]? files);

    UIResult SaveFile(
        string title,
        string fileType,
        out string? file);

    UIResult FolderSelect(
        string title,
        out string? folder);
}

public enum MsgBoxButtonStyles { OK, OKCancel };
public enum MsgBoxIconStyles { Information, Warning, Error };

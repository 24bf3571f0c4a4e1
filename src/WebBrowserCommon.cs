/*
 * Helpers for the embedded browser. InvokeScriptWithErrorHandling calls a named script function
 * through IWebBrowserEx and packs the raw return into a ReturnValues instead of throwing. A null
 * return becomes a failure record that carries an exception naming the script. Any other value
 * becomes a success record holding that value. The two public arrays split script function names
 * into two groups, and no name appears in both.
 */
namespace zentaLio;

public static class WebBrowserCommon
{
    /// <summary>
    /// With no extra arguments the overload without arguments is used. For example,
    /// InvokeScriptWithErrorHandling(web, "CloseWindow") calls web.InvokeScript("CloseWindow").
    /// </summary>
    public static ReturnValues InvokeScriptWithErrorHandling(IWebBrowserEx web, string scriptName, params object[] args)
    {
        var result = args.Length == 0 ? web.InvokeScript(scriptName) : web.InvokeScript(scriptName, args);
        // Only null counts as failure. A non-null result such as an empty string or false is still
        // reported as success.
        if (result == null)
        {
            // The exception is created but not thrown, so callers must inspect the returned
            // ReturnValues. Its message puts the script name before the fixed Japanese suffix.
            return new ReturnValues(-1, 0, "FATAL", null, new Exception($"{scriptName} の実行に失敗しました。"), null);
        }
        // The raw script result is the only element of the ArrayList, so callers read it at index
        // 0.
        return new ReturnValues(0, 0, string.Empty, string.Empty, null, new System.Collections.ArrayList { result });
    }

    /// <summary>
    /// The collection expression builds the array once at type initialization. "readonly" stops the
    /// field from being reassigned but does not stop its elements from being overwritten. Several
    /// names come in families that differ only by suffixes such as PartSign, PartSignGroup and
    /// PartSignForGroupApply.
    /// </summary>
    public static readonly string[] AsyncFunctionList =
    [
        "F3egclInitAppli_initAppli",
        "F3egclFileManageAppli_initAttachList",
        "F3egclFileManageAppli_AppendAttachedAttribute",
        "F3egclFileManageAppli_AppendAttachedAttributePartSign",
        "F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply",
        "F3egclFileManageAppli_AppendAttachedAttributePartSignGroup",
        "F3egclFileManageAppli_SaveAndStop",
        "F3egclFileManageAppli_SaveAndStopPartSignGroup",
        "F3egclInitAppli_tagMapping",
        "F3egclSignatureAppli_checkInputItem",
        "F3egclSignatureAppli_checkInputItemPartSignGroup",
        "F3egclTagConfCheck_tagConfCheck",
        "F3egclTagConfCheck_tagConfCheckPartSignGroup",
        "F3egclXMLDataAppli_saveAppliData",
        "SetPresentationOrgInfo",
        "SetPresentationOrgInfoPartSignGroup",
        "F3egclFileManageAppli_SetAttachedFileSize",
        "F3egclFileManageAppli_importAppliData",
        "F3egclFileManageAppli_importAppliDataPartSignGroup",
        "F3egclXMLDataAppli_backProcess",
        "F3egclFileManageAppli_SignAndSave",
        "F3egclFileManageAppli_SignAndSavePartSign",
        "F3egclFileManageAppli_SignAndSend",
        "F3egclFileManageAppli_SignAndSendPartSign",
        "F3egclFileManageAppli_SignAndSendPartSignGroup",
        "F3egclXMLDataAppli_previewForm",
        "F3egclXMLDataAppli_previewFormConfirm",
        "F3egclPostProcessAppli_deleteAppliData",
        "F3egclFileManageAppli_SaveApplicationPartSignGroup",
        "F3egclXMLDataAppli_getApplyList",
        "F3egclXMLDataAppli_deleteFormPartSignGroup",
        "F3egclXMLDataAppli_deleteFormPartSignForGroupApply",
        "F3egclXMLDataAppli_userVerificationSignAndSave",
        "SetMinistRefInfo",
        "OfficialDocumentDownload_FileDownload",
        "OfficialDocumentDownload_FileDownloadAll",
        "PostOfficialDocumentDownload_FileDownload",
        "PostOfficialDocumentDownload_FileDownloadAll",
        "F3egclXMLDataAppli_storeWorkXMLFile",
        "F3egclInitAppli_initAppliPartSignGroup",
        "F3egclXMLDataAppli_setXMLFormInfo",
        "F3egclXMLDataAppli_previewOfficialDoc",
        "F3egclXMLDataAppli_previewAttachedFile",
        "F3egclXMLDataAppli_getXMLFormInfo",
        "F3egclXMLDataAppli_deleteForm",
        "F3egclXMLDataAppli_deleteFormPartSign",
        "F3egclXMLDataAppli_copyForm",
        "F3egclXMLDataAppli_changeProc",
        "F3egclXMLDataAppli_changeForm",
        "F3egclXMLDataAppli_addForm",
        "F3egclXMLDataAppli_SelectCertificateUI",
        "F3egclUserVerificationXMLDataAppli_backProcess",
        "F3egclSignatureAppli_UrlExistsCheck",
        "F3egclReflectSuspendProcInfoClass_reflectSuspendProcInfo",
        "F3egclPostProcessAppli_restoreAppliData",
        "F3egclPostProcessAppli_deleteWorkData",
        "F3egclInitAppli_initDocumentDetails",
        "F3egclFileManageAppli_SaveApplication",
        "F3egclFileManageAppli_LoadApplication",
        "F3egclFileManageAppli_AppendFeeInfoAttribute",
        "F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroup",
        "AddAttachedFile_DragEnter",
        "AddAttachedFile_Drop",
        "AddAttachedFile_selectFile",
        "F3egclInitAppli_restartLogin",
    ];

    /// <summary>
    /// None of these names appears in AsyncFunctionList, so a given function name falls into at
    /// most one of the two groups.
    /// </summary>
    public static readonly string[] FunctionList =
    [
        "F3egclFileManageAppli_openApplicationConfirmInfo",
        "F3egclFileManageAppli_openElectronicPayment",
        "F3egclFileManageAppli_openInBrowser",
        "SetEraParallelPeriodFlag",
        "CloseWindow",
        "F3egcl_CancelDigitalAuth",
    ];
}

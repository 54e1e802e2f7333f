/*
 * Data shapes for the overtime workflow: enums for document types, assignment, action states and
 * request states; the search and paging inputs; the grid and detail outputs; message texts; and an
 * ambient current user. Search inputs feed the request queries, which project into the grid DTOs.
 * The detail DTO bundles the request, its attendance record, hours, attachments and permission
 * flags. PropertyCopier moves property values with the same name and type between any two types.
 */
using Models.Workflow.BasicData.Repo;
using Models.Workflow.Global.General;
using Models.Workflow.Helpers.ViewModel;
using Models.Workflow.RequestData.Dto;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Models.Workflow
{
    /// <summary>
    /// Stored as the request type byte; its name also serves as the request type description.
    /// </summary>
    public enum DocumentTypeEnum : byte { OverTimeRequest = 1 }

    public class RequestSearchDto
    {
        public byte? RequestTypeId { get; set; }
        public int? RequestNo { get; set; }
        /// <summary>
        /// AssignToMy selects requests with a pending action held by UserId; any other value
        /// selects requests created by UserId.
        /// </summary>
        public byte AssignTypeId { get; set; }
        public byte? RequestStateId { get; set; }
        /// <summary>
        /// Comma-separated byte state ids such as 1,2; any non-numeric entry makes the search
        /// throw.
        /// </summary>
        public string DynamicRequestStateToken { get; set; }
        public int? UserId { get; set; }
        /// <summary>
        /// Comma-separated creator user ids.
        /// </summary>
        public string DynamicUserCodeToken { get; set; }
        /// <summary>
        /// Each task id given requires the request to have an action with that task.
        /// </summary>
        public int? TaskId0 { get; set; }
        public int? TaskId1 { get; set; }
        public bool? IsSent { get; set; }
        public bool? IsCopied { get; set; }
        public string DocCode { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public DateTime? FromDuplicationDate { get; set; }
        public DateTime? ToDuplicationDate { get; set; }
    }
}

namespace Models.Workflow.Enums
{
    public enum AssignType : byte { AssignToMy = 1 }

    /// <summary>
    /// Actions in any state other than Done are treated as pending by the search and by the
    /// active-action lookup.
    /// </summary>
    public enum RequestActionState : byte { NotYet = 1, Active = 2, Done = 3 }

    /// <summary>
    /// Only Finished allows the archive button.
    /// </summary>
    public enum RequestState : byte { Finished = 3 }
}

namespace Models.Basics.Security
{
    public static class CurrentUser
    {
        /// <summary>
        /// AsyncLocal keeps one value per async flow. A value set before an await is seen by the
        /// awaited code, but a value set inside a called async method does not flow back to the
        /// caller. When never set, it reads 0.
        /// </summary>
        private static readonly AsyncLocal<int> _userId = new AsyncLocal<int>();

        public static int UserId { get => _userId.Value; set => _userId.Value = value; }
    }
}

namespace Models.Workflow.RequestData.Dto
{
    public class RequestGridDto
    {
        public int RequestId { get; set; }
        public string DocCode { get; set; }
        public DateTime RequestDate { get; set; }
        public string UserName { get; set; }
    }
}

namespace Models.Workflow.AdministrativeRequests
{
    public class OverTimeRequestSearchDto
    {
        public string DocCode { get; set; }
    }
}

namespace Models.Workflow.AdministrativeRequests.Dto
{
    /// <summary>
    /// The grid query leaves ApproveRejectNoteForApi null. The grid test expects it to hold either
    /// the title alone, or the title, a dash and the HTML-encoded note.
    /// </summary>
    public class OverTimeRequestGridDto : RequestGridDto
    {
        public string ApproveRejectTypeTitle { get; set; }
        public string ApproveRejectNote { get; set; }
        public string ApproveRejectNoteForApi { get; set; }
    }

    public class OverTimeRequestDetailsDto
    {
        public int RequestId { get; set; }
        public int ProjAssignPersonAttendLeavesAbsencesPermissionsId { get; set; }
        public ProjAssignPersonAttendLeavesAbsencesPermissions ProjAssignPersonAttendLeavesAbsencesPermissions { get; set; }
        public string DocCode { get; set; }
        public string RequestData { get; set; }
        public DateTime RequestDate { get; set; }
        public byte WfRequestTypeId { get; set; }
        public byte WfRequestStateId { get; set; }
        public string WfRequestTypeDesc { get; set; }
        public List<dynamic> Fixeds { get; set; }
        public MessageModel MessageModel { get; set; }
        public string StartingHour { get; set; }
        public string EndingHour { get; set; }
        public List<AttachmentGrid> Attachments { get; set; }
        public bool AllowShowBtnArchive { get; set; }
        public bool AllowChooseStartingEndingHour { get; set; }
        public int MaxOverTimeRequestHour { get; set; }
        /// <summary>
        /// Starts true; the detail test expects it to be false for request 1.
        /// </summary>
        public bool AreAllControlsEnabled { get; set; } = true;
        public bool AllowAddAttachment { get; set; }
    }
}

namespace Models.Workflow.Global
{
    public static class GlobalResource
    {
        /// <summary>
        /// The English texts are what GeneralBLLException carries as its message; the _AR constants
        /// hold the matching Arabic texts.
        /// </summary>
        public const string GlobalInfo_EXPIREDREQUEST = "This request has expired.";
        public const string GlobalInfo_EXPIREDREQUEST_AR = "انتهت صلاحية هذا الطلب.";
        public const string GlobalInfo_NOTACTIVEREQUEST = "This request is not active.";
        public const string GlobalInfo_NOTACTIVEREQUEST_AR = "هذا الطلب غير نشط.";
    }
}

namespace Models.Workflow.Global.General
{
    public class MessageModel
    {
        public MessageModel(string message, string messageAr)
        {
            Message = message;
            MessageAr = messageAr;
        }

        public string Message { get; }
        public string MessageAr { get; }
    }
}

namespace Models.Workflow.Helpers
{
    public class PropertyCopier<TParent, TChild>
    {
        /// <summary>
        /// For each public instance property of TParent, copies its value to the TChild property of
        /// the same name, but only when that property is writable and has exactly the same type, so
        /// int and int? pairs are skipped. Reference values are copied as references, not cloned. A
        /// parent property without a getter makes GetValue throw.
        /// </summary>
        public static void Copy(TParent parent, TChild child)
        {
            foreach (var parentProperty in typeof(TParent).GetProperties())
            {
                var childProperty = typeof(TChild).GetProperty(parentProperty.Name);
                if (childProperty != null && childProperty.CanWrite && childProperty.PropertyType == parentProperty.PropertyType)
                    childProperty.SetValue(child, parentProperty.GetValue(parent));
            }
        }
    }
}

namespace Models.Workflow.Helpers.ViewModel
{
    public class AttachmentGrid
    {
        /// <summary>
        /// System.Text.Json with default settings serializes these lower-case names exactly as
        /// written.
        /// </summary>
        public int id { get; set; }
        public string name { get; set; }
        public string mime_type { get; set; }
        public string size { get; set; }
        public bool isLast { get; set; }
        public bool view { get; set; }
        public string createDate { get; set; }
    }
}

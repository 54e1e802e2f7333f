/*
 * Plain entity classes for the workflow tables: requests, their actions, users, overtime hours,
 * attachments, overtime settings and attendance records. Rows relate through id values such as
 * WFRequestId rather than navigation properties. The one exception is an action, which carries its
 * approve or reject type both as a nullable key and as a navigation.
 */
using System;

namespace Models.Workflow.RequestData.Repo
{
    public class WfRequest
    {
        public int WFRequestId { get; set; }
        /// <summary>
        /// Compared against DocumentTypeEnum values cast to byte.
        /// </summary>
        public byte WFRequestTypeId { get; set; }
        /// <summary>
        /// Matched against RequestState values and against the comma-separated state tokens of the
        /// search.
        /// </summary>
        public byte WFRequestStateId { get; set; }
        public string DocNumber { get; set; }
        public string CreatorMessageHeader { get; set; }
        public int CreatorUserId { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// A sent request passes the creation-access check only when all controls are enabled.
        /// </summary>
        public bool IsSent { get; set; }
        public bool IsCopied { get; set; }
        public int ProjAssignPersonAttendLeavesAbsencesPermissionsId { get; set; }
    }
}

namespace Models.Workflow.RequestAction
{
    public class WfRequestAction
    {
        public int WFRequestActionId { get; set; }
        public int WFRequestId { get; set; }
        public int UserId { get; set; }
        public int TaskId { get; set; }
        /// <summary>
        /// Holds a RequestActionState value. Actions not yet Done count as pending in the search
        /// and in the active-action lookup.
        /// </summary>
        public byte WFRequestActionStateId { get; set; }
        /// <summary>
        /// Null until an approve or reject type is chosen; the grid query looks only at actions
        /// where it is set.
        /// </summary>
        public byte? WfApproveRejectTypeId { get; set; }
        public WfApproveRejectType WfApproveRejectType { get; set; }
        public string ApproveRejectNote { get; set; }
    }

    public class WfApproveRejectType
    {
        public byte WfApproveRejectTypeId { get; set; }
        public string Title { get; set; }
    }
}

namespace Models.Workflow.Global.Repo.Repo.User
{
    public class User
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}

namespace Models.Workflow.AdministrativeRequests.Repo
{
    public class MsgRequestOverTime
    {
        public int MsgRequestOverTimeId { get; set; }
        public int WFRequestId { get; set; }
        /// <summary>
        /// Start and end are kept as separate hour and minute bytes, for example 7 and 5 for 07:05.
        /// </summary>
        public byte FromHour { get; set; }
        public byte FromMinute { get; set; }
        public byte ToHour { get; set; }
        public byte ToMinute { get; set; }
    }

    public class MsgRequestAttachment
    {
        public long MSGRequestAttachmentId { get; set; }
        public int WFRequestId { get; set; }
        public string AttachmentName { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public class WfOverTimeRequestSetting
    {
        public int WfOverTimeRequestSettingId { get; set; }
        public byte WorkFlowStateId { get; set; }
        public byte StartingEndingHourEnterState { get; set; }
        public int OverTimeRequestHour { get; set; }
    }
}

namespace Models.Workflow.BasicData.Repo
{
    public class ProjAssignPersonAttendLeavesAbsencesPermissions
    {
        public int ProjAssignPersonAttendLeavesAbsencesPermissionsId { get; set; }
        /// <summary>
        /// A date kept as separate parts; the detail test reads them as parts of a Um Al-Qura
        /// calendar date.
        /// </summary>
        public int Year { get; set; }
        public int MonthNo { get; set; }
        public int DayNo { get; set; }
    }
}

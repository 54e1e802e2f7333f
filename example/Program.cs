/*
 * Builds a small SQLite overtime-request database, then queries it through the overtime app
 * service and prints each result as JSON. Seed points the shared static connection string at the
 * given database, wipes and recreates the schema, and inserts a fixed data set with explicit ids,
 * which the tests also rely on. Main seeds first and sets the current user before making any
 * service call.
 */
using BLL.Workflow.AppServices.AdministrativeRequests;
using DAL.Workflow;
using DALTATO.ExtensionMethods.Paging;
using Models.Basics.Security;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Repo;
using Models.Workflow.BasicData.Repo;
using Models.Workflow.Enums;
using Models.Workflow.Global.Repo.Repo.User;
using Models.Workflow.RequestAction;
using Models.Workflow.RequestData.Repo;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Example
{
    public static class Program
    {
        public static void Seed(string connectionString)
        {
            // This is static and process-wide, so every UnitOfWork created afterwards reads it
            // when it is configured; it must be set before the context below is built.
            UnitOfWork.ConnectionString = connectionString;
            using (var uow = new UnitOfWork())
            {
                // Dropping the database first keeps the explicit ids below from colliding with
                // rows left over from an earlier run. Any existing data at this connection string
                // is lost.
                uow.Database.EnsureDeleted();
                uow.Database.EnsureCreated();
                uow.UserTable.AddRange(new User { UserId = 1, UserName = "Ahmed" }, new User { UserId = 2, UserName = "Sara" });
                // One attendance record, shared by both requests through its id 1.
                uow.ProjAssignPersonAttendLeavesAbsencesPermissionsTable.Add(new ProjAssignPersonAttendLeavesAbsencesPermissions
                {
                    ProjAssignPersonAttendLeavesAbsencesPermissionsId = 1, Year = 1448, MonthNo = 6, DayNo = 3
                });
                // Both are overtime requests. Request 1 is sent, is in state 2 and was created by
                // user 1; request 2 is unsent, is in state 1 and was created by user 2.
                uow.WfRequestTable.AddRange(
                    new WfRequest
                    {
                        WFRequestId = 1, WFRequestTypeId = (byte)DocumentTypeEnum.OverTimeRequest, WFRequestStateId = 2, DocNumber = "OT-1001",
                        CreatorMessageHeader = "Month-end closing", CreatorUserId = 1, CreationDate = new DateTime(2026, 11, 13, 14, 5, 0),
                        IsSent = true, ProjAssignPersonAttendLeavesAbsencesPermissionsId = 1
                    },
                    new WfRequest
                    {
                        WFRequestId = 2, WFRequestTypeId = (byte)DocumentTypeEnum.OverTimeRequest, WFRequestStateId = 1, DocNumber = "OT-1002",
                        CreatorMessageHeader = "Server move", CreatorUserId = 2, CreationDate = new DateTime(2026, 12, 1, 9, 30, 0),
                        ProjAssignPersonAttendLeavesAbsencesPermissionsId = 1
                    });
                // Only request 1 gets overtime hours, 07:05 to 16:00, stored as separate hour and
                // minute bytes.
                uow.MsgRequestOverTimeTable.Add(new MsgRequestOverTime { WFRequestId = 1, FromHour = 7, FromMinute = 5, ToHour = 16, ToMinute = 0 });
                uow.MsgRequestAttachmentTable.Add(new MsgRequestAttachment { WFRequestId = 1, AttachmentName = "timesheet.pdf", CreationDate = new DateTime(2026, 11, 13) });
                // Action ids are left to the database. Request 1 gets a done action with approve
                // type 1 and a two-line note, then an active action, both held by user 2. Request
                // 2 gets a done action by user 1 with type 2. The approve types are inserted
                // through the navigation property, which also fills each foreign key.
                uow.WfRequestActionTable.AddRange(
                    new WfRequestAction
                    {
                        WFRequestId = 1, UserId = 2, TaskId = 1, WFRequestActionStateId = (byte)RequestActionState.Done,
                        WfApproveRejectType = new WfApproveRejectType { WfApproveRejectTypeId = 1, Title = "Approved" },
                        ApproveRejectNote = "Two hours only\nAfter 4 & before 8"
                    },
                    new WfRequestAction { WFRequestId = 1, UserId = 2, TaskId = 2, WFRequestActionStateId = (byte)RequestActionState.Active },
                    new WfRequestAction
                    {
                        WFRequestId = 2, UserId = 1, TaskId = 1, WFRequestActionStateId = (byte)RequestActionState.Done,
                        WfApproveRejectType = new WfApproveRejectType { WfApproveRejectTypeId = 2, Title = "Rejected" }
                    });
                // The setting for workflow state 2, with 4 as its overtime hour value.
                uow.WfOverTimeRequestSettingTable.Add(new WfOverTimeRequestSetting { WorkFlowStateId = 2, StartingEndingHourEnterState = 1, OverTimeRequestHour = 4 });
                // A single save writes the whole graph.
                uow.SaveChanges();
            }
        }

        public static async Task Main()
        {
            Seed("Data Source=example.db");
            // The value is stored in an AsyncLocal, so it flows into the awaited calls below.
            CurrentUser.UserId = 2;
            var service = new OverTimeRequestAppService();
            // Asks for requests that are not copies and have a pending action held by user 2.
            var search = new RequestSearchDto { AssignTypeId = (byte)AssignType.AssignToMy, UserId = 2, IsCopied = false };
            Console.WriteLine(JsonSerializer.Serialize(await service.GetOverTimeRequestsForSearch(search)));
            Console.WriteLine(JsonSerializer.Serialize(await service.GetOverTimeRequestDetails(1, (byte)AssignType.AssignToMy)));
            // An empty DocCode applies no code filter; the page index stays 0 and the page size
            // stays at its default of 10.
            var grid = new PagingParametersDto<OverTimeRequestSearchDto> { Search = new OverTimeRequestSearchDto() };
            Console.WriteLine(JsonSerializer.Serialize(await service.GetAllForGrid(grid)));
        }
    }
}

/*
 * Workflow business services built on UnitOfWork. Most methods open a short-lived context, run one
 * query and dispose it, so the entities they return are detached. RequestAttachment and
 * WFCommonRequestFunctions instead hold a context for the object's whole lifetime. Several filters
 * read CurrentUser.UserId, which must be set in the calling async flow first.
 * Global.GetRequestsForSearch is the shared search: it stacks optional filters, projects into a
 * caller-chosen grid type, applies the caller's expression to that projection, then counts and
 * pages.
 */
using DAL.Workflow;
using Microsoft.EntityFrameworkCore;
using Models.Basics.Security;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Repo;
using Models.Workflow.BasicData.Repo;
using Models.Workflow.Enums;
using Models.Workflow.RequestAction;
using Models.Workflow.RequestData.Dto;
using SST.ExtensionMethods.Paging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BLL.Workflow._IAppServices
{
    public interface ILogData
    {
    }

    public interface ISendMailData
    {
    }
}

namespace BLL.Workflow._IAppServices.AdministrativeRequests
{
    public interface IOverTimeRequestAppService
    {
    }
}

namespace BLL.Workflow._IAppServices._Common
{
    public class RequestAction
    {
        /// <summary>
        /// Returns a request's earliest pending action (lowest action id); with AssignToMy, only
        /// the current user's actions count. Returns null when there is none, for example when all
        /// of a request's actions are Done. With the seed data, request 1 and user 2 yield the
        /// active task 2 action.
        /// </summary>
        public async Task<WfRequestAction> GetRequestActiveAction(int requestId, byte assignTypeId)
        {
            using (var uow = new UnitOfWork())
            {
                var actions = uow.WfRequestActionTable.Get(a => a.WFRequestId == requestId && a.WFRequestActionStateId != (byte)RequestActionState.Done);
                if (assignTypeId == (byte)AssignType.AssignToMy)
                    actions = actions.Where(a => a.UserId == CurrentUser.UserId);

                return await actions.OrderBy(a => a.WFRequestActionId).FirstOrDefaultAsync();
            }
        }
    }

    public class CommonRequestFunctions
    {
        public async Task<ProjAssignPersonAttendLeavesAbsencesPermissions> FillProjAssignPersonAttendLeavesAbsencesPermissionsData(int id)
        {
            using (var uow = new UnitOfWork())
            {
                // Null when no record has that key; the entity becomes detached once the context
                // is disposed.
                return await uow.ProjAssignPersonAttendLeavesAbsencesPermissionsTable.GetByIdAsync(id);
            }
        }
    }
}

namespace BLL.Workflow.ValidatorServices
{
    public class CommonValidatorRequest
    {
        public async Task<bool> HaveUserRequestCreationAccess(int requestId, bool areAllControlsEnabled)
        {
            using (var uow = new UnitOfWork())
            {
                // True only for the current user's own request, and then only if it is unsent or
                // all controls are enabled. Example: seeded request 1 is sent, so its creator
                // passes only when areAllControlsEnabled is true.
                return await uow.WfRequestTable.AnyAsync(a => a.WFRequestId == requestId && a.CreatorUserId == CurrentUser.UserId
                    && (!a.IsSent || areAllControlsEnabled));
            }
        }
    }
}

namespace BLL.Workflow._RepoServices
{
    public class Global
    {
        /// <summary>
        /// A fixed page size; callers choose only the page index.
        /// </summary>
        private const int PageSize = 10;

        /// <summary>displayUserName 2 names each request's creator; 1, the user on its first action that is not done.</summary>
        public async Task<PagingResult<T>> GetRequestsForSearch<T>(byte? requestTypeId, int? requestNo, byte assignTypeId, byte? requestStateId,
            string dynamicRequestStateToken, int? userId, string dynamicUserCodeToken, int? taskId0, int? taskId1, bool? isSent, bool? isCopied,
            Expression<Func<T, bool>> exp, int pageIndex, byte displayUserName) where T : RequestGridDto, new()
        {
            using (var uow = new UnitOfWork())
            {
                // Each non-null filter below is ANDed on. With none given, every request of every
                // type is returned.
                var requests = uow.WfRequestTable.AsQueryable();
                if (requestTypeId != null)
                    requests = requests.Where(a => a.WFRequestTypeId == requestTypeId);
                if (requestNo != null)
                    requests = requests.Where(a => a.WFRequestId == requestNo);
                if (requestStateId != null)
                    requests = requests.Where(a => a.WFRequestStateId == requestStateId);
                if (!string.IsNullOrWhiteSpace(dynamicRequestStateToken))
                {
                    // byte.Parse throws on a blank or non-numeric entry, so a token such as 1,,2
                    // fails.
                    var stateIds = dynamicRequestStateToken.Split(',').Select(byte.Parse).ToList();
                    requests = requests.Where(a => stateIds.Contains(a.WFRequestStateId));
                }
                if (userId != null)
                {
                    // AssignToMy keeps requests where userId holds an action that is not Done; any
                    // other assign type keeps requests that userId created.
                    requests = assignTypeId == (byte)AssignType.AssignToMy
                        ? requests.Where(a => uow.WfRequestActionTable.Any(b => b.WFRequestId == a.WFRequestId && b.UserId == userId
                            && b.WFRequestActionStateId != (byte)RequestActionState.Done))
                        : requests.Where(a => a.CreatorUserId == userId);
                }
                if (!string.IsNullOrWhiteSpace(dynamicUserCodeToken))
                {
                    var userIds = dynamicUserCodeToken.Split(',').Select(int.Parse).ToList();
                    requests = requests.Where(a => userIds.Contains(a.CreatorUserId));
                }
                // The foreach variable is fresh on each pass, so each filter keeps its own task
                // id. When two ids are given, both must appear on the request, though not
                // necessarily on the same action.
                foreach (var taskId in new[] { taskId0, taskId1 }.Where(a => a != null))
                    requests = requests.Where(a => uow.WfRequestActionTable.Any(b => b.WFRequestId == a.WFRequestId && b.TaskId == taskId));
                if (isSent != null)
                    requests = requests.Where(a => a.IsSent == isSent);
                if (isCopied != null)
                    requests = requests.Where(a => a.IsCopied == isCopied);

                // Newest request first, so paging order is fixed by id.
                var rows = requests.OrderByDescending(a => a.WFRequestId)
                    .Select(a => new T
                    {
                        RequestId = a.WFRequestId,
                        DocCode = a.DocNumber,
                        RequestDate = a.CreationDate,
                        UserName = displayUserName == 2
                            ? uow.UserTable.Where(u => u.UserId == a.CreatorUserId).Select(u => u.UserName).FirstOrDefault()
                            : uow.WfRequestActionTable
                                .Where(b => b.WFRequestId == a.WFRequestId && b.WFRequestActionStateId != (byte)RequestActionState.Done)
                                .OrderBy(b => b.WFRequestActionId)
                                .Select(b => uow.UserTable.Where(u => u.UserId == b.UserId).Select(u => u.UserName).FirstOrDefault())
                                .FirstOrDefault()
                    })
                    .Where(exp);

                // Counts every matching row, then fetches page pageIndex; for example, index 1
                // skips 10 rows and takes 10.
                return new PagingResult<T>
                {
                    TotalCount = await rows.CountAsync(),
                    Data = await rows.Skip(pageIndex * PageSize).Take(PageSize).ToListAsync()
                };
            }
        }
    }
}

namespace BLL.Workflow._RepoServices.AdministrativeRequests
{
    public class RequestAttachment : IDisposable
    {
        /// <summary>
        /// One context for the object's whole lifetime, released by Dispose.
        /// </summary>
        private readonly UnitOfWork _UnitOfWork = new UnitOfWork();

        public Task<MsgRequestAttachment> GetRequestAttachment(int requestId)
        {
            // Returns the latest attachment by highest id, or null. The returned task still uses
            // the context, so await it before disposing.
            return _UnitOfWork.MsgRequestAttachmentTable.Get(a => a.WFRequestId == requestId)
                .OrderByDescending(a => a.MSGRequestAttachmentId).FirstOrDefaultAsync();
        }

        public void Dispose() => _UnitOfWork.Dispose();
    }
}

namespace BLL.Workflow.AppServices
{
    public class WFCommonRequestFunctions
    {
        protected readonly UnitOfWork _UnitOfWork = new UnitOfWork();

        /// <summary>
        /// Returns the enum name for the type id, so 1 gives OverTimeRequest; an undefined id gives
        /// its number as text.
        /// </summary>
        public string GetRequestTypeDesc(byte requestTypeId) => ((DocumentTypeEnum)requestTypeId).ToString();

        /// <summary>
        /// Writes the full exception text to the configured trace listeners.
        /// </summary>
        public void TrackException(Exception ex) => Trace.TraceError(ex.ToString());
    }
}

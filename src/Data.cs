/*
 * An Entity Framework Core context over a SQLite database, plus the overtime grid query.
 * UnitOfWork exposes one DbSet per table and builds its connection from a static string shared by
 * every instance, so that string must be set before contexts are created. DbSetExtensions adds
 * short filter and key-lookup helpers used across the data layer. OverTimeRequestRepo runs its
 * query on the context that created it.
 */
using DALTATO.ExtensionMethods.Paging;
using Microsoft.EntityFrameworkCore;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.Repo;
using Models.Workflow.BasicData.Repo;
using Models.Workflow.Global.Repo.Repo.User;
using Models.Workflow.RequestAction;
using Models.Workflow.RequestData.Repo;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DAL.Workflow
{
    public class UnitOfWork : DbContext
    {
        /// <summary>
        /// Read in OnConfiguring, so a change affects only contexts configured afterwards.
        /// </summary>
        public static string ConnectionString { get; set; } = "Data Source=Workflow.db";

        public UnitOfWork()
        {
        }

        /// <summary>
        /// Opens a transaction at the given isolation level immediately; it stays open on this
        /// context until it is committed or the context is disposed.
        /// </summary>
        public UnitOfWork(IsolationLevel isolationLevel)
        {
            Database.BeginTransaction(isolationLevel);
        }

        public DbSet<WfRequest> WfRequestTable { get; set; }
        public DbSet<WfRequestAction> WfRequestActionTable { get; set; }
        public DbSet<User> UserTable { get; set; }
        public DbSet<MsgRequestOverTime> MsgRequestOverTimeTable { get; set; }
        public DbSet<MsgRequestAttachment> MsgRequestAttachmentTable { get; set; }
        public DbSet<WfOverTimeRequestSetting> WfOverTimeRequestSettingTable { get; set; }
        public DbSet<ProjAssignPersonAttendLeavesAbsencesPermissions> ProjAssignPersonAttendLeavesAbsencesPermissionsTable { get; set; }

        /// <summary>
        /// Each access builds a new repo bound to this context, so its queries share this context's
        /// connection and change tracker.
        /// </summary>
        public OverTimeRequestRepo OverTimeRequestRepo => new OverTimeRequestRepo(this);

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseSqlite(ConnectionString);
    }

    public static class DbSetExtensions
    {
        /// <summary>
        /// Only a Where: the query stays composable and runs when it is enumerated.
        /// </summary>
        public static IQueryable<T> Get<T>(this DbSet<T> table, Expression<Func<T, bool>> predicate) where T : class => table.Where(predicate);

        /// <summary>
        /// FindAsync returns an entity this context already tracks without querying; otherwise it
        /// looks the entity up by key and yields null when it is absent.
        /// </summary>
        public static ValueTask<T> GetByIdAsync<T>(this DbSet<T> table, object id) where T : class => table.FindAsync(id);
    }

    public class OverTimeRequestRepo
    {
        private readonly UnitOfWork _UnitOfWork;

        public OverTimeRequestRepo(UnitOfWork unitOfWork)
        {
            _UnitOfWork = unitOfWork;
        }

        /// <summary>
        /// Returns grid rows for one request type, newest request first. For each request, the
        /// latest action (highest action id) that has an approve or reject type supplies the title
        /// and note; when there is none, both are null. Example: request 1 has a typed action and a
        /// later untyped one, so it takes the typed one.
        /// </summary>
        public async Task<PagingResult<OverTimeRequestGridDto>> GetAllForGrid(PagingParametersDto<OverTimeRequestSearchDto> input, DocumentTypeEnum documentType)
        {
            // A null Search or a blank code means no code filter.
            var docCode = input.Search?.DocCode;
            var requests = _UnitOfWork.WfRequestTable.Get(a => a.WFRequestTypeId == (byte)documentType);
            if (!string.IsNullOrWhiteSpace(docCode))
                requests = requests.Where(a => a.DocNumber.Contains(docCode));

            var rows = requests.OrderByDescending(a => a.WFRequestId)
                .Select(a => new
                {
                    Request = a,
                    Action = _UnitOfWork.WfRequestActionTable
                        .Where(b => b.WFRequestId == a.WFRequestId && b.WfApproveRejectTypeId != null)
                        .OrderByDescending(b => b.WFRequestActionId)
                        .FirstOrDefault()
                })
                .Select(a => new OverTimeRequestGridDto
                {
                    RequestId = a.Request.WFRequestId,
                    DocCode = a.Request.DocNumber,
                    RequestDate = a.Request.CreationDate,
                    ApproveRejectTypeTitle = a.Action.WfApproveRejectType.Title,
                    ApproveRejectNote = a.Action.ApproveRejectNote
                });

            // The count covers all filtered rows. The page skips PageIndex * PageSize rows, so
            // index 2 with size 10 returns rows 21 to 30. The two queries run one after the other
            // on the same context.
            return new PagingResult<OverTimeRequestGridDto>
            {
                TotalCount = await rows.CountAsync(),
                Data = await rows.Skip(input.PageIndex * input.PageSize).Take(input.PageSize).ToListAsync()
            };
        }
    }
}

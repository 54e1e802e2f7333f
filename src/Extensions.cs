/*
 * Shared helpers: an expression combiner, paging containers, a Um Al-Qura date parser, an
 * archive-button check, a business exception with its thrower, and an HTML encoder. They do not
 * depend on each other. Only the archive check and the exception touch workflow types, through
 * UnitOfWork, CurrentUser and MessageModel.
 */
using DAL.Workflow;
using Microsoft.EntityFrameworkCore;
using Models.Basics.Security;
using Models.Workflow.Enums;
using Models.Workflow.Global.General;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;

namespace SST.ExtensionMethods.Linq
{
    public static class PredicateBuilder
    {
        /// <summary>
        /// The seed for a chain of And calls; it adds no condition of its own.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>() => a => true;

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // The right lambda is invoked on the left lambda's parameters, so both sides test the
            // same item and the result keeps the left's parameter list.
            var body = Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters));
            return Expression.Lambda<Func<T, bool>>(body, left.Parameters);
        }
    }
}

namespace SST.ExtensionMethods.Paging
{
    public class PagingResult<T>
    {
        public List<T> Data { get; set; }
        public int TotalCount { get; set; }
    }
}

namespace SST.ExtensionMethods.String
{
    public static class StringExtensions
    {
        public static DateTime ConvertToMiladiDate(this string hijriDate)
        {
            // Splits on slash, space and colon, so a y/m/d h:m string gives five numbers. Fewer
            // than five parts throws when indexing, extra parts are ignored, and a blank part (as
            // from a double space) makes int.Parse throw.
            var parts = hijriDate.Split('/', ' ', ':').Select(int.Parse).ToArray();
            // The parts are read in the Um Al-Qura calendar and the result is the matching
            // DateTime; seconds are always zero.
            return new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], 0, new UmAlQuraCalendar());
        }
    }
}

namespace SST.ExtensionMethods.Validators
{
    public class CheckExtensionMethod
    {
        public async Task<bool> AllowShowBtnArchiveInRequest(int requestId, byte requestStateId)
        {
            // Only finished requests can show the archive button; any other state returns false
            // without touching the database.
            if (requestStateId != (byte)RequestState.Finished)
                return false;

            using (var uow = new UnitOfWork())
            {
                // True if the current user holds any action on the request, whatever its state.
                return await uow.WfRequestActionTable.AnyAsync(a => a.WFRequestId == requestId && a.UserId == CurrentUser.UserId);
            }
        }
    }
}

namespace SST.Exceptions.BaseExceptions
{
    public class GeneralBLLException : Exception
    {
        /// <summary>
        /// The English text becomes the exception message, while the full model stays available for
        /// both languages.
        /// </summary>
        public GeneralBLLException(MessageModel messageModel) : base(messageModel.Message)
        {
            MessageModel = messageModel;
        }

        public MessageModel MessageModel { get; }
    }
}

namespace SST.Exceptions.BusinessLogic
{
    public static class ThrowExceptions
    {
        /// <summary>
        /// Always throws, but because the return type is void the compiler still treats code after
        /// a call as reachable.
        /// </summary>
        public static void Business_GeneralBLLException(MessageModel messageModel) => throw new BaseExceptions.GeneralBLLException(messageModel);
    }
}

namespace DALTATO.ExtensionMethods.Paging
{
    public class PagingParametersDto<T>
    {
        /// <summary>
        /// PageIndex is zero-based; PageSize defaults to 10.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 10;
        public T Search { get; set; }
    }

    public class PagingResult<T>
    {
        public List<T> Data { get; set; }
        public int TotalCount { get; set; }
    }
}

namespace DALTATO.ArchitectureBase.ExtensionMethods
{
    public static class StringExtensions
    {
        /// <summary>
        /// Encodes first and swaps newlines afterwards, so the inserted tags are not escaped: a
        /// line break becomes &lt;br /&gt; and &amp; becomes &amp;amp;.
        /// </summary>
        public static string ToHTML(string text) => WebUtility.HtmlEncode(text).Replace("\n", "<br />");
    }
}

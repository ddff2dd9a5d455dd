/*
 * Report contracts: IReport gives an area name, a title and a preferences flag, and the other
 * interfaces add pages, inserted tools, comments or a conformance flag.
 */
using System;
using System.Windows.Controls;
using DorroVik.Data;
using DorroVik.DataView.Tables;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Adds paging to IReport along with disposal; each page is fetched as a Grid by an int index
    /// that works alongside PageCount.
    /// </summary>
    public interface IMultiPageReport  : IReport, IDisposable {
        int PageCount { get; }
        Grid PageContent(int pageIndex);
    }

    public interface IReportWithTools
    {
        object InsertContent();
        string InsertGroupName();
    }

    public interface IReportWithComments {
        void ReloadWithComments(string comments);
        void HideComments();
        string GetCurrentComments();
        bool IsCommentEnabled { get; }        
    }

    public interface IReport
    {
        string AreaName { get; }
        string ReportTitle { get; }
        bool HasPreferences { get; }
    }

    public interface IPRODISTReport
    {
        bool IsPRODISTConformant { get; }
    }
}

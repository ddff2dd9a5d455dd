/*
 * Builds a paged fixed document from a report object that is either chosen by report type or
 * supplied from outside. Setup stores the report and copies its page count, area name, title and
 * preferences flag. Only after that can the viewer be built, because document creation loops over
 * the cached page count and asks the report for each page's content grid. Each page is a margined
 * FixedPage holding a grid with a header, an optional watermark, the report content and an
 * optional numbered footer. Comment and tool calls are passed on to the report.
 */
using DorroVik.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace DorroVik.DataView.Reports
{
	/// <summary>
	///     Report view that renders a report spread over several pages
	/// </summary>
	public class MultiPageReportView : ReportView
	{
		protected const int FooterHeight = 50;
		internal int _pageCount;
		/// <summary>
		/// Set either by CreateContentGrid from the report type or by CreateMultiPageReportView.
		/// Every page, title, comment and dispose call goes through it.
		/// </summary>
		internal IMultiPageReport report;
		private DateTime _reportCreationTime;

		public override void Dispose()
		{
			report.Dispose();
		}

		private bool addFooter = true;
		public MultiPageReportView(SuperBlob blob, ReportType type, bool viewToExport = false,
			bool addFooter = true)
		{
			_blob = blob;
			this.addFooter = addFooter;
			_reportCreationTime = DateTime.Now;
			CreateContentGrid(type);
			Type = type;
			// In export mode the report is still created, but no document or viewer is built here.
			// Pages can be produced later through CreatePages, GetPages or CreateDocument.
			if (!viewToExport)
			{
				PrepareDocumentViewer();
				PrepareDocumentContent();
				DocumentViewer.FitToMaxPagesAcross();
				DocumentViewer.Focus();
			}
		}

		/// <summary>
		/// Setup for a report built elsewhere. It copies the same values CreateContentGrid copies,
		/// but keeps the title as given instead of upper-casing it, and then builds the viewer.
		/// </summary>
		public void CreateMultiPageReportView(IMultiPageReport rv)
		{
			_reportCreationTime = DateTime.Now;
			report = rv;
			_areaName = report.AreaName;
			_pageCount = report.PageCount;
			HasPreferences = report.HasPreferences;
			ReportTitle = report.ReportTitle;
			PrepareDocumentViewer();
			PrepareDocumentContent();
			DocumentViewer.FitToMaxPagesAcross();
			DocumentViewer.Focus();
		}

		/// <summary>
		/// Leaves report unset, so CreateMultiPageReportView has to run before anything renders or
		/// disposes.
		/// </summary>
		public MultiPageReportView()
		{
		}

		/// <summary>
		/// Picks the concrete report for the type, then caches its page count, area name,
		/// preferences flag and upper-cased title. Any type not listed throws
		/// NotImplementedException.
		/// </summary>
		protected override void CreateContentGrid(ReportType type)
		{
			switch (type)
			{
				case ReportType.Outage:
					report = new OutageReportView(_blob);
					break;
				case ReportType.ANEELDisturbances:
					report = new ANEELDisturbancesReportView(_blob);
					break;
				case ReportType.Area:
					report = new AreaReportView(_blob);
					break;
				case ReportType.ANEELFrequencies:
					report = new ANEELFrequenciesReportView(_blob);
					break;
				case ReportType.Digest:
					report = new DigestReportView(_blob);
					break;
				default:
					throw new NotImplementedException();
			}

			_areaName = report.AreaName;
			_pageCount = report.PageCount;
			HasPreferences = report.HasPreferences;
			ReportTitle = report.ReportTitle.ToUpper();
		}

		internal List<PageContent> CreatePages()
		{
			var pages = new List<PageContent>();
			// One FixedPage per page index, from 0 to _pageCount - 1. A count of zero yields an
			// empty list.
			for (var i = 0; i < _pageCount; i++)
			{
				var page = new FixedPage
				{
					Margin = new Thickness(38)
				};
				page.Children.Add(PrepareContent(i));

				var pageContent = new PageContent();
				((IAddChild)pageContent).AddChild(page);
				pages.Add(pageContent);
			}

			return pages;
		}

		/// <summary>
		///     Creates the Document based on current Area parameters
		/// </summary>
		/// <returns></returns>
		public override FixedDocument CreateDocument()
		{
			var retVal = new FixedDocument();

			//Do the work for each page
			for (var i = 0; i < _pageCount; i++)
			{
				var page = new FixedPage
				{
					Margin = new Thickness(38)
				};
				page.Children.Add(PrepareContent(i));

				var pageContent = new PageContent();
				((IAddChild)pageContent).AddChild(page);
				retVal.Pages.Add(pageContent);
			}
			return retVal;
		}

		protected virtual Grid PrepareContent(int page)
		{
			// The rows are the header (HeaderHeight), the content taking the remaining space, and
			// the footer (FooterHeight). InsertContentGrid places the report's grid in row 1.
			var retVal = new Grid();
			retVal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(HeaderHeight) });	//page head
			retVal.RowDefinitions.Add(new RowDefinition());								//content
			retVal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FooterHeight) });	//page foot
			retVal.Children.Add(CreateReportHeader());
			var waterMark = InsertWaterMark();
			if (waterMark != null)
			{
				retVal.Children.Add(waterMark);
			}

			retVal.Children.Add(InsertContentGrid(page));
			if (addFooter)
			{
				// Footer numbers are one-based, so page index 0 prints as page 1.
				retVal.Children.Add(CreateReportFooter(page + 1));
			}
			return retVal;
		}


		/// <summary>
		///     Creates a page footer showing the page number and page count
		/// </summary>
		/// <param name="pageNumber">One-based current page number. This will be appended to the page footer.</param>
		public virtual Grid CreateReportFooter(int pageNumber)
		{
			// Starts from the base footer and adds the localized "page N of M" text right-aligned
			// at row 1, column 1. With pageNumber 2 and _pageCount 3, it reads page 2 of 3.
			var retVal = CreateReportFooter();

			//Page count
			retVal.Children.Add(CreateTextBlockAt(1, 1,
				$"{Utils.StringLocalizavel("REPORT_Pagina")} {pageNumber} {Utils.StringLocalizavel("REPORT_PreposicaoDe")} {_pageCount}",
				HorizontalAlignment.Right));

			return retVal;
		}

		protected Grid InsertContentGrid(int page)
		{
			var retVal = report.PageContent(page);
			Grid.SetColumn(retVal, 0);
			Grid.SetRow(retVal, 1);
			return retVal;
		}

		protected override void PrepareDocumentViewer()
		{
			Document = CreateDocument();
			DocumentViewer = new DocumentViewer
			{
				Document = Document
			};

			CustomizeDocumentViewer(DocumentViewer);
		}

		/// <summary>
		/// Does nothing when the report has no comment support. The members below cast without
		/// checking, so callers should test IsReportWithComments or IsReportWithTools first.
		/// </summary>
		internal override void ReloadWithComments(string comments)
		{
			(report as IReportWithComments)?.ReloadWithComments(comments);
		}

		internal override void HideComments()
		{
			(report as IReportWithComments).HideComments();
		}

		internal override string GetReportComments()
		{
			return (report as IReportWithComments).GetCurrentComments();
		}

		internal override bool IsReportWithComments => report is IReportWithComments;

		internal override bool IsCommentEnabled()
		{
			return (report as IReportWithComments).IsCommentEnabled;
		}

		internal override bool IsReportWithTools => report is IReportWithTools;

		internal override string InsertGroupName()
		{
			return (report as IReportWithTools).InsertGroupName();
		}

		internal List<PageContent> GetPages()
		{
			var pages = new List<PageContent>();
			for (var i = 0; i < _pageCount; i++)
			{
				var page = new FixedPage
				{
					Margin = new Thickness(38)
				};
				page.Children.Add(PrepareContent(i));

				var pageContent = new PageContent();
				((IAddChild)pageContent).AddChild(page);
				pages.Add(pageContent);
			}

			return pages;
		}
	}
}

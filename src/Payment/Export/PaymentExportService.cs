/*
 * Builds an Excel payment report. Payments are fetched through the order service with the caller's
 * query, and a per-call copy of the xlsx template under the web root is opened with Syncfusion
 * XlsIO. The first worksheet is then filled with one row per payment. The A1 title gains the
 * query's date range, and columns A to G receive transaction id, order number metadata, customer,
 * description, amount, submitted time and a Vietnamese status label. The workbook is saved into a
 * memory stream, and the template copy is deleted after writing, or when writing throws.
 */
using Microsoft.AspNetCore.Hosting;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.OrderService.Entities.Enums;
using Syncfusion.XlsIO;

namespace GALREVAN.OrderService.Business.Payment.Export
{
    public class PaymentExportService : IPaymentExportService
    {
        /// <summary>
        /// Source of the payment rows; the export applies no filtering of its own beyond what the
        /// query model passes through.
        /// </summary>
        private readonly IOrderService _orderService;
        /// <summary>
        /// Supplies WebRootPath, the folder whose TemplateFile subfolder holds the report template.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        public PaymentExportService(
                    IOrderService orderService, IWebHostEnvironment environment)
        {
            _orderService = orderService;
            _environment = environment;
        }

        public virtual async Task<MemoryStream> ExportExcelPaymentsAsync(Guid applicationId, OrderPaymentQueryModel queryModel)
        {
            // The same query model drives both the payment selection here and the date range
            // printed in the title.
            var queryResult = await _orderService.GetAllPaymentsAsync(applicationId, queryModel);
            List<OrderPayment> payments = queryResult.Content.ToList();

			MemoryStream memoryStream = new MemoryStream();
			// lấy đường dẫn tới template excel file
			var webRootPath = _environment.WebRootPath;
            var pathToFile = Path.Combine(webRootPath, "TemplateFile", "1.Template_bao_cao_thong_ke_giao_dich.xlsx");
			// A new GUID in the name gives every call a distinct file path, so this copy can be
			// deleted at the end without touching the template.
			var pathToFileVitural = Path.Combine(webRootPath, "TemplateFile", $"1.Template_bao_cao_thong_ke_giao_dich_virtual_{Guid.NewGuid()}.xlsx");

			// The template is copied first so the workbook is opened from the copy, and the stored
			// template file itself is not the one opened. Each export has a copy of its own, so
			// concurrent exports never open, overwrite or delete each other's copy.
			File.Copy(pathToFile, pathToFileVitural, true);
			ExcelEngine _excelEngine = new ExcelEngine();
			_excelEngine.Excel.DefaultVersion = ExcelVersion.Xlsx;
			FileStream fs = new FileStream(pathToFileVitural, FileMode.Open);
			IWorkbook _workbook = _excelEngine.Excel.Workbooks.Open(fs);
			try
			{
				IWorksheet _worksheet;
				_worksheet = _workbook.Worksheets[0];
				//Tạo style cho bảng
				IStyle tableRow = CreateStyleTableRow(_workbook);
				IStyle fontTimesNewRoman = CreateStyleFontTimesNewRoman(_workbook);
				//Ghi tiêu đề cho BC
				var a1 = _worksheet.Range["A1"];
				// Each bound present is appended in local time as dd/MM/yyyy, so a query with only
				// ToDate adds just the "Đến ngày" part.
				if (queryModel.FromDate != null)
					a1.Text += " Từ ngày " + queryModel.FromDate.Value.ToLocalTime().ToString("dd/MM/yyyy");
				if (queryModel.ToDate != null)
					a1.Text += " Đến ngày " + queryModel.ToDate.Value.ToLocalTime().ToString("dd/MM/yyyy");
				if (payments != null && payments.Any())
				{
					// Data starts at worksheet row 3, leaving the rows above as the template has
					// them; payment i lands in row i + 3, so the fifth payment (i = 4) goes to row
					// 7.
					int numRow = 3;
					for (int i = 0; i < payments.Count; i++)
					{
						OrderPayment payment = payments[i];
						//A. mã giao dịch
						_worksheet.Range[$"A{i + numRow}"].Text = payment.TransactionId;
						_worksheet.Range[$"A{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"A{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
						//B. mã đơn hàng
						_worksheet.Range[$"B{i + numRow}"].Text = payment.GetMetadataValue("OrderNumber");
						_worksheet.Range[$"B{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"B{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
						//C. khách hàng
						_worksheet.Range[$"C{i + numRow}"].Text = payment.CustomerName;
						_worksheet.Range[$"C{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"C{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
						//D. loại yêu cầu
						_worksheet.Range[$"D{i + numRow}"].Text = payment.Description;
						_worksheet.Range[$"D{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"D{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
						//E. số tiền
						_worksheet.Range[$"E{i + numRow}"].Number = (double)payment.Amount;
						_worksheet.Range[$"E{i + numRow}"].NumberFormat = "#,##0";
						_worksheet.Range[$"E{i + numRow}"].CellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
						_worksheet.Range[$"E{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
						//F. ngày gửi
						_worksheet.Range[$"F{i + numRow}"].Text = payment.SubmittedTime.ToLocalTime().ToString("HH:mm, dd/MM/yyyy");
						_worksheet.Range[$"F{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"F{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

						_worksheet.Range[$"G{i + numRow}"].Text = TranslateStatusToVietnamese(payment.StatusEnumObj);
						_worksheet.Range[$"G{i + numRow}"].CellStyle = tableRow;
						_worksheet.Range[$"G{i + numRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
					}
				}
			}
			catch (Exception)
			{
				_excelEngine.Dispose();
				fs.Dispose();
				File.Delete(pathToFileVitural);
				return null;
			}

			// Saving has to happen before the engine is disposed, and the file stream must be
			// closed before the copy can be deleted.
			_workbook.SaveAs(memoryStream);
			_excelEngine.Dispose();
			fs.Dispose();
			File.Delete(pathToFileVitural);
			return memoryStream;
        }



        /// <summary>
        /// Tạo style của TableRow
        /// </summary>
        /// <param name="workbook"></param>
        /// <returns></returns>
        private static IStyle CreateStyleTableRow(IWorkbook workbook)
        {
            // The style is registered on the workbook by name, and the returned instance is shared
            // by every text cell in the loop.
            IStyle TableRow = workbook.Styles.Add("TableRow");
            TableRow.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            TableRow.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            TableRow.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            TableRow.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
            TableRow.Font.FontName = "Times New Roman";
            TableRow.WrapText = true;
            TableRow.VerticalAlignment = ExcelVAlign.VAlignCenter;
            TableRow.Font.Size = 11;
			return TableRow;
        }

        /// <summary>
        /// Tạo style Font Chữ là Times New Roman
        /// </summary>
        /// <param name="workbook"></param>
        /// <returns></returns>
        private static IStyle CreateStyleFontTimesNewRoman(IWorkbook workbook)
        {
            IStyle FontTimesNewRoman = workbook.Styles.Add("FontTimesNewRoman");
            FontTimesNewRoman.Font.FontName = "Times New Roman";
            FontTimesNewRoman.Font.Size = 11;
			return FontTimesNewRoman;
        }

        /// <summary>
        /// Any status value not listed here, including values outside the enum, falls to the "Không
        /// xác định" label.
        /// </summary>
        private string TranslateStatusToVietnamese(PaymentStatusEnum status)
        {
            switch (status)
            {
                case PaymentStatusEnum.Hold: return "Tạm hoãn thanh toán";
                case PaymentStatusEnum.Pending: return "Đang thanh toán";
                case PaymentStatusEnum.Failed: return "Thanh toán thất bại";
                case PaymentStatusEnum.Success: return "Đã thanh toán";
                case PaymentStatusEnum.Reconciled: return "Giao dịch đã đối soát";
                default: return "Không xác định"; 
            }
        }
	}
}

/*
 * File helpers for transaction control: one writes a result text file, the other finds a period's
 * imported file by how its name ends.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.OrderService.Entities;
using System;
using System.IO;
using System.Linq;

namespace GALREVAN.OrderService.Business
{
    public class TransactionControlHelper
    {
        /// <summary>
        /// The file ends up holding exactly the result, replacing any earlier content. The folder
        /// in the path must already exist, or the calls throw.
        /// </summary>
        public static void WriteTransactionControlResultToFileTxt(string resultTxtFilePath, string result)
        {
            if (!File.Exists(resultTxtFilePath))
            {
                // Tạo tập tin nếu chưa tồn tại
                using (FileStream fs = new(resultTxtFilePath, FileMode.Create))
                {
                    // Đóng tập tin sau khi tạo xong
                    fs.Close();
                    // Dispose fs
                    fs.Dispose();
                }
            }

            // Ghi chuỗi vào tập tin
            File.WriteAllText(resultTxtFilePath, string.Empty);
            File.WriteAllText(resultTxtFilePath, result);
        }

        /// <summary>
        /// Returns the first file in webPath/importFolderName whose path ends with the period id, a
        /// dot and fileExtension. The extension is given without its dot, for example "xlsx".
        /// Returns null if the folder or such a file is missing.
        /// </summary>
        public static string GetTransactionControlPeriodFilePath(string webPath, string importFolderName,
            TransactionControlPeriodEntity period, string fileExtension)
        {
            string directoryPath = Path.Combine(webPath, importFolderName);
            if (Directory.Exists(directoryPath))
            {
                string filePath = Directory.GetFiles(directoryPath).FirstOrDefault(f => f.EndsWith($"{period.Id}.{fileExtension}"));

                if (!string.IsNullOrEmpty(filePath))
                {
                    return Path.Combine(webPath, importFolderName, filePath);
                }
            }
            return null;
        }
    }
}

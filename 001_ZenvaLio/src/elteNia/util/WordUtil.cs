/*
 * Writes text to and reads text from .docx files through NPOI's XWPF model. The writer makes one
 * paragraph per block separated by a blank line; the reader returns the non-empty paragraphs.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace elteNia.util
{
    class WordUtil
    {
        #region  Word
        public static void WordWrite(string path, String content)
        {
            // The document opens with a bold red title paragraph bordered on all four sides,
            // followed by the body paragraphs.
            XWPFDocument doc = new XWPFDocument();
            XWPFParagraph paragraph = doc.CreateParagraph();
            paragraph.Alignment = ParagraphAlignment.LEFT;
            paragraph.BorderBottom = Borders.Double;
            paragraph.BorderTop = Borders.Double;
            paragraph.BorderRight = Borders.Double;
            paragraph.BorderLeft = Borders.Double;

            XWPFRun runTitle = paragraph.CreateRun();
            runTitle.SetText("1、转写结果");
            runTitle.IsBold = true;
            runTitle.SetColor("FF0000");

            // Blocks are split on an empty line written as CRLF CRLF. A single CRLF stays inside
            // its block's text.
            string[] contentArray = System.Text.RegularExpressions.Regex.Split(content, "\r\n\r\n", RegexOptions.IgnoreCase);

            foreach (string item in contentArray)
            {
                XWPFParagraph paragraph2 = doc.CreateParagraph();
                paragraph2.IndentationFirstLine = 500;

                XWPFRun runBody = paragraph2.CreateRun();
                runBody.SetFontFamily("宋体", FontCharRange.CS);
                runBody.FontSize = 12;
                runBody.TextPosition = 7;
                // 添加文本
                runBody.SetText(item);
            }

            // 创建.docx文件
            System.IO.FileStream sw = new System.IO.FileStream(path, System.IO.FileMode.Create);
            // The stream above uses FileMode.Create, so any existing file at path is overwritten.
            doc.Write(sw);
            sw.Close();
        }
        #endregion

        #region  Word
        public static String WordRead(string path)
        {

            XWPFDocument doc;
            using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
            {
                doc = new XWPFDocument(fs);
            }
            StringBuilder content = new StringBuilder();
            foreach (var p in doc.Paragraphs)
            {
                String text = p.ParagraphText;
                // Whitespace-only paragraphs are skipped, and each kept paragraph ends with
                // Environment.NewLine.
                if (text.Trim() != "")
                {
                    content.AppendLine(text);
                }
            }

            return content.ToString();
        }
        #endregion
    }
}

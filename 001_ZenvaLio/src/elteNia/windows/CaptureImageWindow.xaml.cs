/*
 * Lets the user capture a screen region, turn it into text with one of two OCR services, and hand
 * the text back through the result field. On load, a short timer minimizes the windows and the
 * minimize starts an external capture program. The bitmap that program puts on the clipboard is
 * then shown in the image control, and both windows are restored. The two OCR buttons encode that
 * image to JPEG and send it from a background thread, while a timer animates the progress bar and
 * the Dispatcher applies the UI updates. The table OCR response is cached, so the radio buttons
 * can switch between a raw dump of every cell and a column analysis built from user-set column
 * words.
 */
using ClipboardHelper;
using DazzleUI2.Demo.ifly.ocr;
using ZenvaLio.tencent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TencentCloud.Ocr.V20181119.Models;
using elteNia.util;

namespace elteNia.windows
{
    /// <summary>
    /// Holds one output row built by getMethodText from the cell texts under the name, price and
    /// unit columns; a property stays null when its column has no cell in that row.
    /// </summary>
    class RowData
    {
        public string title { get; set; }

        public string price { get; set; }

        public string unit { get; set; }

        public RowData() { }
    }

    /// <summary>
    /// CaptureImageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CaptureImageWindow : Window
    {
        /// <summary>
        /// Shared by two uses: first the one-shot startup delay that fires Jietu, then the progress
        /// ticker of each OCR run. Each path stops it and sets it to null when done, so every run
        /// creates a fresh timer.
        /// </summary>
        private DispatcherTimer dispatcherTimer=null;

        /// <summary>
        /// Filled from the rich text box by applyBtn_Click just before the dialog closes with
        /// DialogResult true.
        /// </summary>
        internal string result;

        /// <summary>
        /// Set by the two radio buttons and read from the background thread in yesBtn_Click to
        /// choose how the table is rendered.
        /// </summary>
        private int method = 0; // 0 表示分析词，1表示原始解析

        /// <summary>
        /// Last table OCR response, kept so that switching the radio buttons or saving new column
        /// words re-renders without another request. It stays null until the first table
        /// recognition succeeds, and the handlers return early in that case.
        /// </summary>
        private RecognizeTableAccurateOCRResponse recognizeTableAccurateOCRResponse = null;

        public CaptureImageWindow()
        {
            InitializeComponent();
            // Shows the saved "|"-separated column words so the user can edit them.
            this.methodTb.Text = Properties.Settings.Default.methodStr;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both OCR buttons run the same gate: the saved registration flag must be set, and a
            // fresh OperateHttpWeb.Verification reply must contain "success". This remote check
            // runs on the UI thread before any work starts.
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("请选注册");
                return;
            }
            else
            {
                if (Properties.Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
            }

            // Only a BitmapImage is accepted, which is the type the clipboard handler produces, so
            // this check also catches the case where nothing has been captured yet.
            if (!(this.CaptureImage.Source is BitmapImage))
            {
                MessageBox.Show("请先截图");
                return;
            }

            // The buttons stay disabled until the background work queues their re-enable, which
            // prevents a second concurrent request and closing the window mid-run.
            this.okBtn.IsEnabled = false;
            this.yesBtn.IsEnabled = false;
            this.closeBtn.IsEnabled = false;
            this.progressBar.Value = 0;
            this.msgTb.Visibility = Visibility.Visible;
            this.msgTb.Text = "...";
            // The progress is simulated: each 100 ms tick adds 10 whatever the real state is, and
            // the result handler jumps the bar to 100.
            this.dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);
            this.dispatcherTimer.Tick += new EventHandler(this.ShowProgress);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.dispatcherTimer.IsEnabled = true;
            this.dispatcherTimer.Start();

            // The image is encoded here on the UI thread, which owns the BitmapImage; only the
            // byte array crosses to the worker.
            byte[] buff = this.getJPGFromImageControl(this.CaptureImage.Source as BitmapImage);
            // Delegate BeginInvoke runs the request on a thread-pool thread, so the window stays
            // responsive.
            new Action(() =>
            {
                try
                {
                    // General text path: the raw reply from OcrGeneralRequest.Headers is parsed by
                    // IFlyOcrUtil.parse, and its dataStr is appended after any existing text,
                    // whereas the table path clears the box first.
                    string repStr = OcrGeneralRequest.Headers(buff);
                    DazzleUI2.Demo.ifly.ocr.model.Data rep = IFlyOcrUtil.parse(repStr);

                    // Every UI update goes back through the Dispatcher. The three BeginInvoke
                    // calls share SystemIdle priority and run in the order queued, so the buttons
                    // are re-enabled only after the result or the error has been shown.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.rtb.AppendText(rep.dataStr);

                        this.progressBar.Value = 100;
                        this.dispatcherTimer.Stop();
                        this.dispatcherTimer = null;
                    }), DispatcherPriority.SystemIdle, null);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.dispatcherTimer.Stop();
                        this.dispatcherTimer = null;

                        MessageBox.Show("出错了。" + ex.Message);
                    }), DispatcherPriority.SystemIdle, null);
                }
                // Sits after the try/catch, so it is queued on both the success and the failure
                // path.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.okBtn.IsEnabled = true;
                    this.yesBtn.IsEnabled = true;
                    this.closeBtn.IsEnabled = true;
                }), DispatcherPriority.SystemIdle, null);
            }).BeginInvoke(null, null);
        }

        private void ShowProgress(object sender, EventArgs e)
        {
            this.progressBar.Value += 10.0;
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("请选注册");
                return;
            }
            else
            {
                if (Properties.Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
            }

            if (!(this.CaptureImage.Source is BitmapImage))
            {
                MessageBox.Show("请先截图");
                return;
            }

            this.okBtn.IsEnabled = false;
            this.yesBtn.IsEnabled = false;
            this.closeBtn.IsEnabled = false;
            this.progressBar.Value = 0;
            this.msgTb.Visibility = Visibility.Visible;
            this.msgTb.Text = "...";

            this.dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);
            this.dispatcherTimer.Tick += new EventHandler(this.ShowProgress);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.dispatcherTimer.IsEnabled = true;
            this.dispatcherTimer.Start();

            byte[] buff = this.getJPGFromImageControl(this.CaptureImage.Source as BitmapImage);
            new Action(() =>
            {
                try
                {
                    // The response is stored in the field before rendering so the radio buttons
                    // can later show it in the other mode.
                    RecognizeTableAccurateOCRResponse rep = OcrTencentTool.ocr(buff);
                    this.recognizeTableAccurateOCRResponse = rep;
                    TableInfo[] tableInfos = rep.TableDetections;


                    string msg = "";
                    bool isTrue = true;
                    string temp = "";
                    // Mode 1 flattens every cell of every detected table into one string, each
                    // trimmed text followed by ";", in the order the response lists them.
                    if (method == 1)
                    {
                        StringBuilder sb = new StringBuilder();

                        // 响应信息
                        foreach (TableInfo tableInfo in tableInfos)
                        {
                            foreach (TableCellInfo cellInfo in tableInfo.Cells)
                            {
                                sb.Append(cellInfo.Text.Trim());
                                sb.Append(";");
                            }
                        }
                        temp = sb.ToString();
                    }
                    else if (method == 0)
                    {
                        // Mode 0 reads the field assigned just above, so it relies on that
                        // assignment coming first.
                        temp = getMethodText(out isTrue, out msg);
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.progressBar.Value = 100;
                        this.dispatcherTimer.Stop();
                        this.dispatcherTimer = null;
                        // When getMethodText fails, it returns null with a message, and the box
                        // keeps its current text.
                        if (isTrue)
                        {
                            rtb.Document.Blocks.Clear();
                            rtb.AppendText(temp);
                        }
                        else
                        {
                            MessageBox.Show(msg);
                        }
                    }), DispatcherPriority.SystemIdle, null);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.dispatcherTimer.Stop();
                        this.dispatcherTimer = null;
                        MessageBox.Show("出错了。" + ex.Message);
                    }), DispatcherPriority.SystemIdle, null);
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.okBtn.IsEnabled = true;
                    this.yesBtn.IsEnabled = true;
                    this.closeBtn.IsEnabled = true;
                }), DispatcherPriority.SystemIdle, null);
            }).BeginInvoke(null, null);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard bitmaps are how a capture reaches this window; the handler is removed
                // again in Window_Closed.
                ClipboardMonitor.OnClipboardChange += this.ClipboardMonitor_OnClipboardChange;
                ClipboardMonitor.Start();
                // Startup sequence: after one 100 ms tick, Jietu minimizes the windows and
                // Window_StateChanged launches the capture tool. The bitmap the tool places on the
                // clipboard then arrives through ClipboardMonitor_OnClipboardChange, which
                // restores both windows.
                this.dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);
                this.dispatcherTimer.Tick += new EventHandler(this.Jietu);
                this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                this.dispatcherTimer.IsEnabled = true;
                this.dispatcherTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void Jietu(object sender, EventArgs e)
        {
            // Stopping after the first tick starts the capture only once per window open and frees
            // the field for the progress timer.
            this.repeatBtn_Click(null, null);
            this.dispatcherTimer.Stop();
            this.dispatcherTimer = null;
        }

        private void ClipboardMonitor_OnClipboardChange(ClipboardFormat format, object data)
        {
            // Only bitmap content is handled; text and other clipboard changes are ignored.
            if (ClipboardFormat.Bitmap.Equals(format))
            {
                // Dispatcher.Invoke runs the conversion and the window changes on the UI thread,
                // which owns the Image control and both windows.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    System.Windows.Media.Imaging.BitmapImage source = this.BitmapToImageSource(data as System.Drawing.Bitmap);
                    this.CaptureImage.Source = source;
                    // Restoring the main window as well undoes the minimize done by
                    // repeatBtn_Click.
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    this.WindowState = WindowState.Normal;
                }), new object[0]);
            }
        }

        private System.Windows.Media.Imaging.BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // The bitmap is saved as BMP into memory and loaded back as a WPF BitmapImage.
            // CacheOption OnLoad makes EndInit read all the pixels at once, which lets the using
            // block dispose the stream before the image is used.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                memoryStream.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Re-encodes the displayed image as a single-frame JPEG and returns its bytes, which both
        /// OCR requests send.
        /// </summary>
        public byte[] getJPGFromImageControl(BitmapImage imageC)
        {
            MemoryStream memoryStream = new MemoryStream();
            JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
            jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(imageC));
            jpegBitmapEncoder.Save(memoryStream);
            return memoryStream.ToArray();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unsubscribes and stops the static monitor so it no longer calls into this closed
            // window.
            ClipboardMonitor.OnClipboardChange -= this.ClipboardMonitor_OnClipboardChange;
            ClipboardMonitor.Stop();
        }

        private void applyBtn_Click(object sender, RoutedEventArgs e)
        {
            this.result = this.GetText();
            DialogResult = true;
            Close();
        }

        private string GetText()
        {
            // A range over the whole document returns its plain text, including the paragraph
            // breaks the rich text box adds.
            System.Windows.Documents.TextRange textRange = new System.Windows.Documents.TextRange(this.rtb.Document.ContentStart, this.rtb.Document.ContentEnd);
            return textRange.Text;
        }

        /// <summary>
        /// Minimizing is what starts a capture, because Window_StateChanged reacts to the Minimized
        /// state; errors go to the message text block rather than a dialog.
        /// </summary>
        private void repeatBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                this.showMsg(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the saved column words as substrings of cell texts to find the name, price and
        /// unit column indexes, using the defaults 名称, 价格 and 单位 for any missing part. It then
        /// places each cell in those columns into a RowData by its RowTl. It returns null, with
        /// isTrue false and a message, when any column is missing or fewer than two rows result.
        /// </summary>
        private string getMethodText(out bool isTrue, out string msg)
        {
            string[] colxNames = Properties.Settings.Default.methodStr.Split('|');
            string colxName = "名称";
            int colx = -1;

            string coly1Name = "价格";
            int coly1 = -1;

            string coly2Name = "单位";
            int coly2 = -1;

            if (colxNames.Length > 0)
            {
                colxName = colxNames[0];
            }
            if (colxNames.Length > 1)
            {
                coly1Name = colxNames[1];
            }
            if (colxNames.Length > 2)
            {
                coly2Name = colxNames[2];
            }

            TableInfo[] tableInfos = recognizeTableAccurateOCRResponse.TableDetections;

            // 分析表格中是否包含具体内容
            foreach (TableInfo tableInfo in tableInfos)
            {
                foreach (TableCellInfo cellInfo in tableInfo.Cells)
                {
                    // A later matching cell replaces an earlier column index, except that an index
                    // kept at 0 is never replaced. The break below leaves only the inner loop, so
                    // the remaining tables are still scanned.
                    if (cellInfo.Text.Contains(colxName) && colx != 0)
                    {
                        colx = (int)cellInfo.ColTl;
                    }
                    if (cellInfo.Text.Contains(coly1Name) && coly1 != 0)
                    {
                        coly1 = (int)cellInfo.ColTl;
                    }
                    if (cellInfo.Text.Contains(coly2Name) && coly2 != 0)
                    {
                        coly2 = (int)cellInfo.ColTl;
                    }
                    if (colx != -1 && coly1 != -1 && coly2 != -1)
                    {
                        break;
                    }
                }
            }

            // An index still at -1 means no cell in any table contained that word.
            if (colx == -1 || coly1 == -1 || coly2 == -1)
            {
                msg = "当前表格不包含" + Properties.Settings.Default.methodStr + "信息";
                isTrue = false;
                return null;
            }

            List<RowData> rowDatas = new List<RowData>();
            foreach (TableInfo tableInfo in tableInfos)
            {
                foreach (TableCellInfo cellInfo in tableInfo.Cells)
                {
                    // If two words resolved to the same column, a cell matches more than once and
                    // each match writes its own property.
                    if (cellInfo.ColTl == colx)
                    {
                        int rowIndex = (int)cellInfo.RowTl;
                        RowData cellData = null;
                        // A row index at or beyond the list length appends one new RowData; an
                        // index inside the list fills the existing entry at that position.
                        if (rowIndex >= rowDatas.Count)
                        {
                            cellData = new RowData();
                            rowDatas.Add(cellData);
                        }
                        else {
                            cellData = rowDatas.ElementAt(rowIndex);
                        }
                        cellData.title = cellInfo.Text.Trim();
                    }
                    if (cellInfo.ColTl == coly1)
                    {
                        int rowIndex = (int)cellInfo.RowTl;
                        RowData cellData = null;
                        if (rowIndex >= rowDatas.Count)
                        {
                            cellData = new RowData();
                            rowDatas.Add(cellData);
                        }
                        else
                        {
                            cellData = rowDatas.ElementAt(rowIndex);
                        }
                        cellData.price = cellInfo.Text.Trim();
                    }
                    if (cellInfo.ColTl == coly2)
                    {
                        int rowIndex = (int)cellInfo.RowTl;
                        RowData cellData = null;
                        if (rowIndex >= rowDatas.Count)
                        {
                            cellData = new RowData();
                            rowDatas.Add(cellData);
                        }
                        else
                        {
                            cellData = rowDatas.ElementAt(rowIndex);
                        }
                        cellData.unit = cellInfo.Text.Trim();
                    }
                }
            }

            // Row 0 holds the header cells, so at least one more row is needed before there is
            // data to output.
            if (rowDatas.Count < 2)
            {
                isTrue = false;
                msg = "没有具体数据";
                return null;
            }

            // 处理结果
            StringBuilder sb = new StringBuilder();
            // Example with the default words: header cells 名称, 价格 and 单位 in columns 0 to 2, plus
            // one data row 苹果, 5, 斤, give the rows [header, data]. Starting at 1 skips the header
            // and outputs "苹果5元每斤；". An empty unit drops the 每 part.
            for (int i = 1; i < rowDatas.Count; i++)
            {
                RowData line = rowDatas.ElementAt(i);
                sb.Append(line.title);
                sb.Append(line.price);
                sb.Append("元");
                if (!string.IsNullOrWhiteSpace(line.unit))
                {
                    sb.Append("每");
                    sb.Append(line.unit);
                }
                sb.Append("；");
               
            }
            isTrue = true;
            msg = null;
            return sb.ToString();
        }

        private void showMsg(string message)
        {
            this.msgTb.Text = message;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.method = 0;
                if (this.recognizeTableAccurateOCRResponse == null)
                {
                    return;
                }
                // The column-word box becomes visible only once there is a response to apply it
                // to.
                this.methodTb.Visibility = System.Windows.Visibility.Visible;

                string msg = "";
                bool isTrue = false;
                string temp = getMethodText(out isTrue, out msg);
                if (!isTrue)
                {
                    MessageBox.Show(msg);
                    return;
                }
                this.rtb.Document.Blocks.Clear();
                this.rtb.AppendText(temp);
            }
            catch { }
        }

        /// <summary>
        /// Raw mode applies the same flattening as mode 1 in yesBtn_Click, but to the cached
        /// response, with no new request.
        /// </summary>
        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.method = 1;
                if (this.recognizeTableAccurateOCRResponse == null)
                {
                    return;
                }

                TableInfo[] tableInfos = this.recognizeTableAccurateOCRResponse.TableDetections;
                StringBuilder sb = new StringBuilder();
                // 相应信息
                foreach (TableInfo tableInfo in tableInfos)
                {
                    foreach (TableCellInfo cellInfo in tableInfo.Cells)
                    {
                        sb.Append(cellInfo.Text.Trim());
                        sb.Append(";");
                    }
                }
                this.rtb.Document.Blocks.Clear();
                this.rtb.AppendText(sb.ToString());
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving new column words requires exactly three "|"-separated parts. The trimmed
                // text is stored in settings, then RadioButton_Checked re-renders, which also sets
                // method back to 0.
                string[] colxNames = this.methodTb.Text.Split('|');
                if (colxNames.Length != 3)
                {
                    this.msgTb.Text = "分析策略词语错误";
                    return;
                }

                Properties.Settings.Default.methodStr = this.methodTb.Text.Trim();
                Properties.Settings.Default.Save();
                this.RadioButton_Checked(null, null);
            }
            catch (Exception ex)
            {
                this.msgTb.Text = ex.Message;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                // Runs on a worker thread so the sleep below does not block the UI.
                new Action(() =>
                {
                    // 休息1000，等待窗口切换
                    System.Threading.Thread.Sleep(1000);
                    // The capture tool starts from a path relative to the current working
                    // directory, with no console window; its capture comes back through the
                    // clipboard handler.
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.FileName = @"1.0.0.222\screencapture.exe";
                    startInfo.CreateNoWindow = true;
                    System.Diagnostics.Process.Start(startInfo);
                }).BeginInvoke(null, null);
            }
        }
    }
}

/*
 * Runs a WPF page where the user edits text in a rich text box, picks entries from voice and
 * background combo boxes, and moves sliders whose labels echo their values. Init fills the voice
 * and background-type lists from App tables once the page has loaded. Choosing a background type
 * calls setBg to rebuild the background list; the "zdy" type first copies a user-chosen audio file
 * into an "other" folder under the working directory. doDub synthesizes the text and mixes it with
 * a background track, reporting progress through showMsg, which posts label updates through the
 * dispatcher. The file dialogs save and restore Environment.CurrentDirectory so that relative
 * paths such as "other" keep resolving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace elteNia.pages
{
	/// <summary>
	/// Logique d'interaction pour RealPersonPage.xaml
	/// </summary>
	public partial class RealPersonPage : Page
	{

		private bool isTransformed = false;

		private List<ComboBoxItem> fyrlist;

		private List<ComboBoxItem> bgTypelist;

		private List<ComboBoxItem> bglist;

		private System.Media.SoundPlayer mediaPlaer;

		/// <summary>
		/// Relative path (under "other") of the last audio file accepted for the "zdy" background
		/// type. It is reset to null when a type other than "zdy" or "wbjy" is chosen, and setBg
		/// uses it to preselect that file.
		/// </summary>
		private string zdyInputFile = null;

		/// <summary>
		/// Set only by the "wbjy" branch of comboBoxBgType_SelectionChanged and cleared at the
		/// start of every background-type change; doDub hands it to the mixer.
		/// </summary>
		private bool isWbjy = false;

		private bool isNTimes = false;

		private bool isRepeatPlay = false;

		private System.Threading.Semaphore _s = new System.Threading.Semaphore(0, 1);

		public RealPersonPage()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			oneTimesRadioBtn.IsChecked = true;
			Init();
		}

		private void Init()
		{
			fyrlist = new List<ComboBoxItem>();
			// Treats App.fyr as a two-column table, so Length / 2 is the row count: for example,
			// 12 elements give 6 items.
			int len = App.fyr.Length / 2;
			for (int i = 0; i < len; i++)
			{
				ComboBoxItem comboBoxItem = new ComboBoxItem();
				// Column 1 is the text shown, and column 0 is kept in DataContext as the item's
				// value.
				comboBoxItem.Content = App.fyr[i, 1];
				comboBoxItem.DataContext = App.fyr[i, 0];
				fyrlist.Add(comboBoxItem);
			}
			comboBoxFayinren.ItemsSource = fyrlist;
			if (fyrlist.Count > 0)
			{
				// Selecting the first item raises comboBoxFayinren_SelectionChanged.
				comboBoxFayinren.SelectedIndex = 0;
			}
			bgTypelist = new List<ComboBoxItem>();
			len = App.bgType.Length / 2;
			for (int j = 0; j < len; j++)
			{
				ComboBoxItem comboBoxItem = new ComboBoxItem();
				// The column order is the reverse of the voice table: column 0 is shown, and
				// column 1 is the value that comboBoxBgType_SelectionChanged compares with "zdy"
				// and "wbjy".
				comboBoxItem.Content = App.bgType[j, 0];
				comboBoxItem.DataContext = App.bgType[j, 1];
				bgTypelist.Add(comboBoxItem);
			}
			comboBoxBgType.ItemsSource = bgTypelist;
			if (bgTypelist.Count > 0)
			{
				// This selection raises comboBoxBgType_SelectionChanged, which builds the first
				// background list through setBg.
				comboBoxBgType.SelectedIndex = 0;
			}
		}

		private void halfBtn_Click(object sender, RoutedEventArgs e)
		{
			Insert("[0.5秒]");
		}

		private void oneBtn_Click(object sender, RoutedEventArgs e)
		{
			Insert("[1秒]");
		}

		private void twoBtn_Click(object sender, RoutedEventArgs e)
		{
			Insert("[2秒]");
		}

		private void thirtyBtn_Click(object sender, RoutedEventArgs e)
		{
			Insert("[30秒]");
		}

		private void sixtyBtn_Click(object sender, RoutedEventArgs e)
		{
			Insert("[60秒]");
		}

		private void importBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// A file dialog can change the process working directory, so the directory is
				// restored afterwards to keep relative paths valid.
				string currentDirectory = Environment.CurrentDirectory;
				Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
				openFileDialog.Filter = "文本文件|*.txt;";
				if (openFileDialog.ShowDialog() == true)
				{
					// Reads with Encoding.Default (the system ANSI code page on .NET Framework),
					// and SetText then replaces the whole document.
					string text = new StreamReader(openFileDialog.FileName, System.Text.Encoding.Default).ReadToEnd();
					SetText(text);
				}
				Environment.CurrentDirectory = currentDirectory;
			}
			catch (Exception ex)
			{
				MessageBox.Show("导入失败" + ex.Message);
			}
		}

		private void msgLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Any failure to launch the help page is ignored.
				System.Diagnostics.Process.Start("https://www.dubhelp.example/pyzjhelp.html");
			}
			catch
			{
			}
		}

		private void sliderYusu_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// ValueChanged can fire while InitializeComponent is still setting slider values,
			// before the label field is assigned.
			if (labelYusu != null)
			{
				// The value is truncated to an integer for display, so 3.9 shows as "3".
				int value = (int)e.NewValue;
				labelYusu.Content = "" + value;
			}
		}

		private void sliderFyrYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (labelFyrYinliang != null)
			{
				int value = (int)e.NewValue;
				labelFyrYinliang.Content = "" + value;
			}
		}

		private void comboBoxBgType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Cleared first so that only the "wbjy" branch leaves the flag set.
			isWbjy = false;
			foreach (ComboBoxItem item in e.AddedItems)
			{
				if ("zdy".Equals(item.DataContext.ToString()))
				{
					if (!Properties.Settings.Default.isRegistered)
					{
						MessageBox.Show("未注册用户不能自定义背景音乐");
						// Reverts to the previously selected type, which raises this handler again
						// for that item.
						comboBoxBgType.SelectedItem = e.RemovedItems[0];
						return;
					}
					string currentDirectory = Environment.CurrentDirectory;
					Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
					openFileDialog.Filter = "音频文件(*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma;";
					bool? result = openFileDialog.ShowDialog();
					// The folder is created even when the dialog is cancelled, because setBg lists
					// its files below.
					Directory.CreateDirectory(currentDirectory + "\\other");
					if (result == true && TryOpenInputFile(openFileDialog.FileName))
					{
						// The copy is skipped when the chosen file already is the target inside
						// "other", because File.Copy onto the same file throws. Paths are compared
						// case-insensitively.
						if (!openFileDialog.FileName.Equals(Path.GetFullPath(currentDirectory + "\\other\\" + openFileDialog.SafeFileName), StringComparison.OrdinalIgnoreCase))
							File.Copy(openFileDialog.FileName, currentDirectory + "\\other\\" + openFileDialog.SafeFileName, overwrite: true);
						zdyInputFile = "other\\" + openFileDialog.SafeFileName;
					}
					Environment.CurrentDirectory = currentDirectory;
					// Runs even on cancel. zdyInputFile then keeps its earlier value, and when
					// that is null, setBg selects the first file.
					setBg("zdy", zdyInputFile);
				}
				else if ("wbjy".Equals(item.DataContext.ToString()))
				{
					setBg(item.DataContext.ToString());
					isWbjy = true;
				}
				else
				{
					// Passes the display name, which setBg matches by substring against column 1
					// of App.bg.
					setBg(item.Content.ToString());
					zdyInputFile = null;
				}
			}
		}

		private void sliderBgYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (labelBgYinliang != null)
			{
				int value = (int)e.NewValue;
				labelBgYinliang.Content = "" + value;
			}
		}

		private void label1_Copy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marks the click handled so that it does not bubble to parent elements.
			e.Handled = true;
			new windows.BgMusicWindow
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen
			}.ShowDialog();
		}

		private void FlowDocument_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string text = GetText(richTextBox);
			// TextRange text ends each paragraph with "\r\n", so the comparison includes it. The
			// gray placeholder is cleared on the first click.
			if ("欢迎使用声悦合成专家，我们专注语音识别、语音合成软件，淘宝搜声悦科技2017。\r\n".Equals(text))
			{
				richTextBox.Document.Blocks.Clear();
			}
			ShowBtn();
		}

		private void richTextBox_MouseLeave(object sender, MouseEventArgs e)
		{
			string text = GetText(richTextBox);
			// Only line breaks are removed, so a document holding just spaces does not get the
			// placeholder back.
			text = text.Replace("\r\n", "");
			if ("".Equals(text))
			{
				richTextBox.Document.Blocks.Clear();
				System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
				paragraph.Inlines.Add("欢迎使用声悦合成专家，我们专注语音识别、语音合成软件，淘宝搜声悦科技2017。");
				paragraph.Foreground = Brushes.Gray;
				richTextBox.Document.Blocks.Add(paragraph);
			}
		}

		private void richTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void playBtn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			string text = GetText(richTextBox);
			if ("欢迎使用声悦合成专家，我们专注语音识别、语音合成软件，淘宝搜声悦科技2017。\r\n".Equals(text))
			{
				richTextBox.Document.Blocks.Clear();
			}
			ShowBtn();
		}

		private void comboBoxFayinren_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBoxItem comboBoxItem = e.AddedItems[0] as ComboBoxItem;
				// Compares the item's position with the edition setting. This only warns: the
				// selection is kept.
				if (comboBoxFayinren.Items.IndexOf(comboBoxItem) > 35 && "标准版".Equals(Properties.Settings.Default.Version))
				{
					MessageBox.Show("标准版只能选择前35位发音人");
				}
			}
			catch (Exception)
			{
			}
		}

		private void sliderFyrYinliang_Copy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (labelFyrYinliang_Copy != null)
			{
				int value = (int)e.NewValue;
				labelFyrYinliang_Copy.Content = "" + value;
			}
		}

		private void sliderBgYinliang2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (labelBgYinliang2 != null)
			{
				int value = (int)e.NewValue;
				labelBgYinliang2.Content = "" + value;
			}
		}

		private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			new windows.AuditionRealPersonWindow
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen
			}.ShowDialog();
		}

		private string GetText(RichTextBox richTextBox)
		{
			// The range spans the whole document, and its text ends every paragraph with "\r\n".
			System.Windows.Documents.TextRange textRange = new System.Windows.Documents.TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
			return textRange.Text;
		}

		private void SetText(string str)
		{
			System.Windows.Documents.TextRange textRange = new System.Windows.Documents.TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
			textRange.Text = str;
		}

		private void ShowBtn()
		{
			showTb.Visibility = Visibility.Visible;
			halfBtn.Visibility = Visibility.Visible;
			oneBtn.Visibility = Visibility.Visible;
			twoBtn.Visibility = Visibility.Visible;
			thirtyBtn.Visibility = Visibility.Visible;
			sixtyBtn.Visibility = Visibility.Visible;
		}

		private string SelectSaveFile(object name, string extension)
		{
			string fileName = null;
			string currentDirectory = Environment.CurrentDirectory;
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			// The default name is a fixed string. The method returns null when the dialog is
			// cancelled.
			saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension("声悦合成");
			saveFileDialog.Filter = extension;
			if (saveFileDialog.ShowDialog() == true)
			{
				fileName = saveFileDialog.FileName;
			}
			Environment.CurrentDirectory = currentDirectory;
			return fileName;
		}

		private void doDub(model.KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName)
		{
			try
			{
				// Builds a fresh parameter set: voice, pitch, speed, volume and text come from
				// fyrParam, while Rdn, the 16000 Hz sample rate and the gb2312 text encoding are
				// fixed.
				model.KDXFText2SoundParamter paramter = new model.KDXFText2SoundParamter();
				paramter.Pitch = fyrParam.Pitch;
				paramter.Rdn = 2;
				paramter.Speed = fyrParam.Speed;
				paramter.Sample_rate = 16000;
				paramter.Text_encoding = "gb2312";
				paramter.Voice_name = fyrParam.Voice_name;
				paramter.Volume = fyrParam.Volume;
				paramter.Ptext = fyrParam.Ptext;
				string out_file = "tts_sample.wav";
				business.Text2Sound text2Sound = new business.Text2Sound();
				paramter.setAllPart(fyrParam.getAllPart());
				showMsg("开始合成...");
				text2Sound.DoText2Sound(paramter);
				showMsg("正在合成...");
				model.MixProperties fyrMixProperties = new model.MixProperties();
				// The mixer reads the speech from tts_sample.wav, relative to the working
				// directory.
				fyrMixProperties.FileName = out_file;
				fyrMixProperties.Volume = fyrParam.Volume;
				model.MixProperties bgMixProperties = new model.MixProperties();
				bgMixProperties.FileName = bgFileName;
				bgMixProperties.Volume = bgVolume;
				bgMixProperties.Volume2 = bgVolume2;
				business.MixSoundAndBackground mixSoundAndBackground = new business.MixSoundAndBackground(fyrMixProperties, bgMixProperties);
				// Major version 6 and above is Windows Vista and later. Older systems go through
				// doMix4XP.
				if (Environment.OSVersion.Version.Major >= 6)
				{
					mixSoundAndBackground.doMix(paramter.getAllPart(), isWbjy, isNTimes);
				}
				else
				{
					mixSoundAndBackground.doMix4XP(paramter.getAllPart(), isWbjy, isNTimes);
				}
				showMsg("合成完成。");
			}
			catch (Exception ex)
			{
				// Any failure in synthesis or mixing ends up as the status text instead of
				// propagating.
				showMsg(ex.Message);
			}
		}

		private void showMsg(string msg)
		{
			// BeginInvoke returns at once, and the update runs at SystemIdle priority after queued
			// work. When several messages are posted in a row, the label ends on the last one.
			this.Dispatcher.BeginInvoke(new Action(delegate
			{
				msgLabel.Content = msg;
			}), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
		}

		private void Insert(string text)
		{
			if (richTextBox.Selection != null)
			{
				// Keeps the selected text and appends the marker after it. With an empty
				// selection, this simply inserts at the caret.
				richTextBox.Selection.Text = richTextBox.Selection.Text + text;
			}
		}

		private bool TryOpenInputFile(string file)
		{
			bool result = false;
			try
			{
				if (Environment.OSVersion.Version.Major >= 6)
				{
					// Opens the file with NAudio's MediaFoundationReader only as a probe and
					// disposes it at once. Any exception marks the file unsupported.
					using (new NAudio.Wave.MediaFoundationReader(file))
					{
						result = true;
					}
				}
				else
				{
					// Before Vista, any file is accepted without probing.
					result = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Not a supported input file ({ex.Message})");
			}
			return result;
		}

		private void setBg(string bgType, string bgName = null)
		{
			bglist = new List<ComboBoxItem>();
			int index = 0;
			if ("zdy".Equals(bgType))
			{
				// Lists every file in "other", so the list index of each item equals its position
				// i in the array.
				string[] files = Directory.GetFiles(Environment.CurrentDirectory + "\\other");
				for (int i = 0; i < files.Length; i++)
				{
					string filePath = files.ElementAt(i);
					ComboBoxItem comboBoxItem = new ComboBoxItem();
					string fileName = filePath.Substring(filePath.LastIndexOf('\\') + 1);
					comboBoxItem.Content = fileName;
					comboBoxItem.DataContext = filePath;
					bglist.Add(comboBoxItem);
					// Substring match, so the last file whose name occurs in bgName wins. For
					// example, bgName "other\\a.mp3" selects "a.mp3".
					if (bgName != null && bgName.Contains(fileName))
					{
						index = i;
					}
				}
			}
			else
			{
				// App.bg is read as three columns: name shown, category text matched against
				// bgType, and value. index stays 0 here.
				int len = App.bg.Length / 3;
				for (int j = 0; j < len; j++)
				{
					ComboBoxItem comboBoxItem = new ComboBoxItem();
					if (App.bg[j, 1].Contains(bgType))
					{
						comboBoxItem.Content = App.bg[j, 0];
						comboBoxItem.DataContext = App.bg[j, 2];
						bglist.Add(comboBoxItem);
					}
				}
			}
			comboBoxBg.ItemsSource = bglist;
			if (bglist.Count > 0)
			{
				// Only set when the list is not empty, because index 0 is out of range otherwise.
				comboBoxBg.SelectedIndex = index;
			}
		}

		private void CopyBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Copies the full text, including the trailing paragraph line breaks.
				Clipboard.SetText(GetText(richTextBox));
				MessageBox.Show("复制成功");
			}
			catch (Exception ex)
			{
				MessageBox.Show("出错了" + ex);
			}
		}

		private void PasteBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string text = Clipboard.GetText();
				// Appends the trimmed clipboard text at the end of the document, not at the caret.
				richTextBox.AppendText(text.Trim());
			}
			catch (Exception ex)
			{
				showMsg(ex.Message);
			}
		}

		private void TextTemplateBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				e.Handled = true;
				windows.TextTemplateWindow textTemplateWindow = new windows.TextTemplateWindow();
				textTemplateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				if (textTemplateWindow.ShowDialog() == true)
				{
					// On OK, the document is replaced by a single paragraph holding the template
					// text.
					richTextBox.Document.Blocks.Clear();
					System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
					paragraph.Inlines.Add(textTemplateWindow.TemplateContent);
					richTextBox.Document.Blocks.Add(paragraph);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("出错误" + ex.Message);
			}
		}

		private void Save2TextTemplateBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string text = GetText(richTextBox);
				if (string.IsNullOrWhiteSpace(text))
				{
					showMsg("内容为空");
				}
				else
				{
					// The new text goes in front of the existing file content. For example, new
					// "A\r\n" and existing "B" are written as "A\r\n\r\n\r\nB".
					text = text + "\r\n\r\n";
					string path = Environment.CurrentDirectory + "//txt//我的.txt";
					if (File.Exists(path))
					{
						StreamReader streamReader = new StreamReader(path, System.Text.Encoding.Default);
						text += streamReader.ReadToEnd();
						streamReader.Close();
					}
					// If the "txt" folder is absent, the writer throws and the catch shows the
					// error.
					StreamWriter streamWriter = new StreamWriter(path, append: false, System.Text.Encoding.Default);
					streamWriter.Write(text);
					streamWriter.Flush();
					streamWriter.Close();
					showMsg("保存成功");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("出错了" + ex.Message);
			}
		}

		private void BeautifyBtn_Click(object sender, RoutedEventArgs e)
		{
			string text = GetText(richTextBox);
			string[] strArr = new string[]
			{
				"@",
				"#",
				"$",
				"^",
				"&",
				"~",
				"*"
			};
			foreach (string oldValue in strArr)
			{
				text = text.Replace(oldValue, "");
			}
			// Every line break becomes a full stop. For example, "ab@\r\ncd\r\n" becomes "ab。cd。".
			text = text.Replace("\r\n", "。");
			SetText(text);
		}

		private void ClearBtn_Click(object sender, RoutedEventArgs e)
		{
			richTextBox.Document.Blocks.Clear();
		}

		private void AuditionBtn_Click(object sender, RoutedEventArgs e)
		{
			string text = GetText(richTextBox);
			// The length counts the trailing line breaks. Checks run in order: too long, then
			// unregistered over 60, then, for registered users, an online check whose reply must
			// contain "success".
			if (text.Length > 10240)
			{
				MessageBox.Show("内容过长,最多5000字");
			}
			else if (!Properties.Settings.Default.isRegistered && text.Length > 60)
			{
				MessageBox.Show("未注册用户转换字数不能超过40");
			}
			else if (Properties.Settings.Default.isRegistered && util.OperateHttpWeb.Verification().IndexOf("success") == -1)
			{
				MessageBox.Show("您已经退出登录，请重新注册");
			}
		}

		private void MakeBtn_Click(object sender, RoutedEventArgs e)
		{
			string text = GetText(richTextBox);
			if (text.Length > 10240)
			{
				MessageBox.Show("内容过长,最多5000字");
			}
			else if (!Properties.Settings.Default.isRegistered && text.Length > 60)
			{
				MessageBox.Show("未注册用户转换字数不能超过40");
			}
			else if (Properties.Settings.Default.isRegistered && util.OperateHttpWeb.Verification().IndexOf("success") == -1)
			{
				MessageBox.Show("您已经退出登录，请重新注册");
			}
		}

		private void MyWorksBtn_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this);
			// Stores a label in a static parameter that is read when the works page loads.
			model.PageLoadParameter.WorksPageParameter = "真人合成";
		}
	}
}

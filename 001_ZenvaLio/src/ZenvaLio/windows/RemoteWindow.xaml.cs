using ZenvaLio.util;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using elteNia;
using Properties = elteNia.Properties;

namespace ZenvaLio.windows
{
    /// <summary>
    /// RemoteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteWindow : Window
    {
        /// <summary>
        /// v == 1 changes the title and shows panel2 instead of panel. When App.isDrameTixg()
        /// returns true, the hint text is replaced.
        /// </summary>
        public RemoteWindow(int v=0)
        {
            InitializeComponent();
            try
            {
                if (v==1)
                {
                    this.Title = "手机输入，远程控制播报内容";
                    this.panel.Visibility = Visibility.Collapsed;
                    this.panel2.Visibility = Visibility.Visible;

                }
                if(App.isDrameTixg())
                {
                    this.tb.Text= "请使用手机版语音播报APP，扫码配对，配对成功后即可手机输入，远程控制";
                }
            }
            catch(Exception e)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The URL is saved as typed; the refresh then re-reads it, so the QR code matches what
            // was stored.
            Properties.Settings.Default.websocketUrl = this.urlTB.Text;
            Properties.Settings.Default.websocketStart = this.cbox.IsChecked == true;
            Properties.Settings.Default.Save();

            RefreshRemoteInfo();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshRemoteInfo();
            if (Properties.Settings.Default.websocketStart)
            {
                this.cbox.IsChecked = true;
            }
            else
            {
                this.cbox.IsChecked = false;
            }
        }

        /// <summary>
        /// Encodes at error correction level H and renders a PNG with module size 2 and a
        /// two-module quiet zone. Any failure leaves the previous image in place.
        /// </summary>
        private void ShowImage(string websocketUrl)
        {
            Gma.QrCodeNet.Encoding.QrCode qrCode = new Gma.QrCodeNet.Encoding.QrCode();
            Gma.QrCodeNet.Encoding.QrEncoder qrEncoder = new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.H);
            var converter = new System.Windows.Media.ImageSourceConverter();
            try
            {
                qrEncoder.TryEncode(websocketUrl, out qrCode);
                var renderer = new GraphicsRenderer(new FixedModuleSize(2, QuietZoneModules.Two));
                var memoryStream = new System.IO.MemoryStream();

                renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, memoryStream);
                // The stream is rewound so the converter reads the PNG from its first byte.
                memoryStream.Position = 0;
                this.image.Source = (System.Windows.Media.ImageSource)converter.ConvertFrom(memoryStream);
            }
            catch
            {

            }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // With the URL emptied, the refresh shows the default local address instead.
            Properties.Settings.Default.websocketUrl = string.Empty;
            Properties.Settings.Default.websocketStart = false;
            this.cbox.IsChecked = false;
            RefreshRemoteInfo();
            Properties.Settings.Default.Save();
        }

        private void RefreshRemoteInfo()
        {
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.websocketUrl))
            {
                this.urlTB.Text = "ws://"+ IPAddress.GetLocalIPAddress()+ "/Server";
            }
            else
            {
                this.urlTB.Text= Properties.Settings.Default.websocketUrl;
            }

            var data = new Dictionary<string, string>()
            {
                { "IP",getIP(this.urlTB.Text) },
                { "Port",getPort(this.urlTB.Text) },
                { "RegisterCode",Properties.Settings.Default.RegisterCode}

            };
            var jsonString = JsonConvert.SerializeObject(data);
            ShowImage(jsonString);
        }

        private string getIP(string text)
        {
            try
            {
                int x= text.IndexOf("//");
                int y = text.LastIndexOf(":");
                if(y<x)
                {
                    y = text.LastIndexOf("/");
                }
                return text.Substring(x+2, y-x-2);
            }
            catch
            {

            }
            return null;
        }

        private  string  getPort(string text)
        {
            try
            {
                int x = text.IndexOf("//");
                int y = text.LastIndexOf(":");
                if (y < x)
                {
                    return "80";
                }
                else
                {
                    int a= text.LastIndexOf("/");
                    return text.Substring(y+1, a- y-1);
                }
            }
            catch
            {

            }
            return null;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Unlike the save button, this clears the stored URL but keeps the checkbox's start
            // flag.
            Properties.Settings.Default.websocketUrl = string.Empty;
            
            Properties.Settings.Default.websocketStart = this.cbox.IsChecked == true;
            Properties.Settings.Default.Save();
            this.Close();
        }
    }
}

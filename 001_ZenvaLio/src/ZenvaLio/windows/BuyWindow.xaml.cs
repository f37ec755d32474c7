/*
 * Runs a purchase window for registering this machine. On load, it posts the machine code to a
 * pre-payment endpoint, reads the price and registration code from the JSON reply, and draws two
 * payment QR codes as PNG images. A button then posts the machine code and the stored registration
 * code to a finish endpoint and shows the result in a text block. Clicking that text copies a
 * contact number or the registration code, depending on which message it shows.
 */
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Newtonsoft.Json;
using ZenvaLio.model;
using ZenvaLio.model.pay;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using elteNia.api;
using elteNia.util;

namespace ZenvaLio.windows
{
    /// <summary>
    /// BuyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BuyWindow : Window
    {
        /// <summary>
        /// Set from the prePay reply in Window_Loaded and read by both later handlers, so they see
        /// this initial value if loading failed.
        /// </summary>
        private  string registerCode = "REGISTER_CODE_PLACEHOLDER";
        public BuyWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
            try
            {
            string url = "/pcSoftPay/prePay";
            Dictionary<string, string> _params = new Dictionary<string, string>();
            _params.Add("MachineCode", OperateHttpWeb.getRegisterMachineCode());
            _params.Add("softType", "ZenvaLio");
            _params.Add("subject", "注册码");
            _params.Add("remark", "remark");
            var result=ApiUtil.post(url, _params, false);
            PCSoftPayModel pcSoftPayModel = JsonConvert.DeserializeObject<PCSoftPayModel>(result);

            string vxPay = pcSoftPayModel.vxPay;
            string aliPay = pcSoftPayModel.aliPay;
            registerCode = pcSoftPayModel.registerCode;
            int amount = pcSoftPayModel.amount;

            // The amount arrives in hundredths, so 990 is shown as 9.9.
            amountTextBox.Text = string.Format("注册码{0}元，可在一台电脑上注册，重做系统不受影响，更换硬件失效。",amount/100.0);


            QrCode qrCode = new QrCode();
            QuietZoneModules quietZoneModules = QuietZoneModules.Two;
            // Level H error correction, and the encoder and converter serve both QR codes.
            QrEncoder qrEncoder = new QrEncoder(ErrorCorrectionLevel.H);
            ImageSourceConverter imageSourceConverter = new ImageSourceConverter();

            // Each code has its own empty catch, so a failure on one leaves that image blank and
            // the other is still tried.
            try
            {
                // vxPay is itself a JSON string, and only its code_url is encoded, whereas the
                // aliPay string is encoded as it stands.
                ZenvaLio.model.pay.VXPayModel vxPayModel = JsonConvert.DeserializeObject<ZenvaLio.model.pay.VXPayModel>(vxPay);
                qrEncoder.TryEncode(vxPayModel.code_url, out qrCode);
                // Each module is drawn two pixels wide with a two-module quiet zone.
                var renderer = new GraphicsRenderer(new FixedModuleSize(2, quietZoneModules));
                MemoryStream ms = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, ImageFormat.Png, ms);
                // The stream is rewound so the converter reads the PNG from its first byte.
                ms.Position = 0;
                vxPayImage.Source = (ImageSource)imageSourceConverter.ConvertFrom(ms);
            }
            catch
            {
            }

            try
            {
                qrEncoder.TryEncode(pcSoftPayModel.aliPay, out qrCode);
                var renderer = new GraphicsRenderer(new FixedModuleSize(2, quietZoneModules));
                MemoryStream ms = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, ImageFormat.Png, ms);
                ms.Position = 0;
                aliPayImage.Source = (ImageSource)imageSourceConverter.ConvertFrom(ms);
            }
            catch
            {
            }
            }
            catch (System.Exception ex)
            {
                // A failed request or parse shows its message where the price would be.
                amountTextBox.Text = ex.Message;
            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            string url = "/pcSoftPay/finishPay";
            Dictionary<string, string> _params = new Dictionary<string, string>();
            _params.Add("MachineCode", OperateHttpWeb.getRegisterMachineCode());
            _params.Add("softType", "ZenvaLio");
            _params.Add("RegisterCode", registerCode);
            _params.Add("remark", "remark");
            string result;
            try
            {
                result = ApiUtil.post(url, _params, false);
            }
            catch (System.Exception ex)
            {
                msgText.Text = ex.Message;
                return;
            }

            // Only the exact reply "fail" counts as failure, so any other reply, even an empty
            // one, is reported as success.
            if ("fail".Equals(result))
            {
                msgText.Text = "支付失败，如果您已付款但未收到注册码，请联系客服QQ123456789";

                return;
            }

            msgText.Text = "支付成功，注册码位：" + registerCode+"，点击复制";


           
        }

        private void msgText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The choice rests on the message wording set in Button_Click, so the two must change
            // together, and an error message that matches neither copies nothing.
            if (msgText.Text.Contains("支付失败"))
            {
           
                Clipboard.SetText("123456789");
                MessageBox.Show("QQ号已复制");
                return;
            }
            if (msgText.Text.Contains("支付成功"))
            {
                Clipboard.SetText(registerCode);
                MessageBox.Show("注册码已复制");
            }

        }
    }
}

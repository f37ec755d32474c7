// 替代 Gma.QrCodeNet（QrCode.Net，本地源不提供）：只含 BuyWindow、RemoteWindow 调用的成员；编码交给 QRCoder。
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// This stub has only H, while QrCode.Net also has L, M and Q; TryEncode maps the name to
    /// QRCoder's ECCLevel by text, so any added value must match a QRCoder name.
    /// </summary>
    public enum ErrorCorrectionLevel
    {
        H
    }

    /// <summary>
    /// 二维码模块矩阵（不含静区），true 为深色模块。
    /// </summary>
    public class BitMatrix
    {
        private readonly bool[,] modules;

        public BitMatrix(bool[,] modules)
        {
            this.modules = modules;
        }

        public int Width { get { return modules.GetLength(0); } }

        public bool this[int i, int j] { get { return modules[i, j]; } }
    }

    public class QrCode
    {
        public BitMatrix Matrix { get; internal set; }
    }

    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel level;

        public QrEncoder(ErrorCorrectionLevel level)
        {
            this.level = level;
        }

        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = new QrCode();
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            try
            {
                using (var generator = new QRCodeGenerator())
                using (QRCodeData data = generator.CreateQrCode(content, (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), level.ToString())))
                {
                    // QRCoder 的矩阵四周带 4 个模块的静区，这里去掉，由渲染器按 QuietZoneModules 另加。
                    const int quiet = 4;
                    int width = data.ModuleMatrix.Count - 2 * quiet;
                    var modules = new bool[width, width];
                    for (int x = 0; x < width; x++)
                        for (int y = 0; y < width; y++)
                            modules[x, y] = data.ModuleMatrix[y + quiet][x + quiet];
                    qrCode.Matrix = new BitMatrix(modules);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// This stub has only Two, while QrCode.Net also offers Zero and Four.
    /// </summary>
    public enum QuietZoneModules
    {
        Two = 2
    }

    public class FixedModuleSize
    {
        public int ModuleSize { get; private set; }
        public QuietZoneModules QuietZoneModules { get; private set; }

        public FixedModuleSize(int moduleSize, QuietZoneModules quietZoneModules)
        {
            ModuleSize = moduleSize;
            QuietZoneModules = quietZoneModules;
        }
    }

    public class GraphicsRenderer
    {
        private readonly FixedModuleSize size;

        public GraphicsRenderer(FixedModuleSize size)
        {
            this.size = size;
        }

        /// <summary>
        /// 黑白绘制矩阵并按给定格式写入流。
        /// </summary>
        public void WriteToStream(BitMatrix matrix, ImageFormat imageFormat, Stream stream)
        {
            int m = size.ModuleSize;
            int quiet = (int)size.QuietZoneModules;
            int pixels = (matrix.Width + 2 * quiet) * m;
            using (var bitmap = new Bitmap(pixels, pixels))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    for (int x = 0; x < matrix.Width; x++)
                        for (int y = 0; y < matrix.Width; y++)
                            if (matrix[x, y])
                                g.FillRectangle(Brushes.Black, (x + quiet) * m, (y + quiet) * m, m, m);
                }
                bitmap.Save(stream, imageFormat);
            }
        }
    }
}

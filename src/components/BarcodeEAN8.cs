using System;
using System.Drawing;
using CommonLib.util;

namespace CommonLib.components
{
    /// <summary>
    /// Рисует штрихкод EAN-8: охранный знак 101, четыре цифры набора L, центр 01010, четыре цифры
    /// набора R, охранный знак 101 - 67 модулей по пикселю, штрихи во всю высоту.
    /// Контрольная цифра не проверяется: цифры рисуются как даны.
    /// </summary>
    public class BarcodeEAN8
    {
        const int WIDTH = 74;
        const int HEIGHT = 66;

        static readonly string[] setL = { "0001101", "0011001", "0010011", "0111101", "0100011",
                                          "0110001", "0101111", "0111011", "0110111", "0001011" };

        /// <summary>
        /// Модули символа: '1' - штрих, '0' - пробел
        /// </summary>
        static string getModules(string code)
        {
            if (code == null || code.Length != 8 || !CommonUtils.isDigitString(code))
                throw new ArgumentException("Код EAN-8 должен состоять из 8 цифр: " + code);
            string res = "101";
            for (int i = 0; i < 8; i++)
            {
                if (i == 4) res += "01010";
                string l = setL[code[i] - '0'];
                // набор R - инверсия набора L
                res += i < 4 ? l : l.Replace('0', 'x').Replace('1', '0').Replace('x', '1');
            }
            return res + "101";
        }

        public Image Encode(string code)
        {
            string modules = getModules(code);
            Bitmap bmp = new Bitmap(WIDTH, HEIGHT);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                int left = (WIDTH - modules.Length) / 2;
                for (int i = 0; i < modules.Length; i++)
                    if (modules[i] == '1')
                        g.FillRectangle(Brushes.Black, left + i, 0, 1, HEIGHT);
            }
            return bmp;
        }
    }
}

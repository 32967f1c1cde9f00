using System;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommonLib.XSD
{
    using System.Xml.Schema;

    ///<summary>
    ///Контрольное число ЭС формируется как остаток от деления контрольного числа
    ///МОДЕЛЬ данных ПФР на модуль «101» (см. п. 4.6 данного документа).
    ///Полученный остаток делится на модуль «101» до тех пор, пока значение остатка
    ///от деления не станет менее модуля «101».
    ///При получении остатка «100» или «101» контрольное число МОДЕЛЬ данных ПФР
    ///(2 последние цифры ЭС) считается равным нулю.
    /// </summary>
    public class XmlSchemaFacetSnils : XmlSchemaFacet
    {
        /// <summary>
        /// Reduces a weighted digit sum to the two-digit check value; 100 and 101 count as 0,
        /// larger sums are reduced modulo 101 and checked again, so 202 gives 0 and 150 gives 49.
        /// </summary>
        private static int snilsControlSumCheck(int controlSum)
        {
            if (controlSum == 100 | controlSum == 101)
            {
                controlSum = 0;
            }

            // Sums from 0 to 99 pass through unchanged here.
            if (controlSum > 101)
            {
                int v = controlSum % 101;
                controlSum = snilsControlSumCheck(v);
            }

            return controlSum;
        }

        /// <summary>
        /// Returns null when the value is valid, otherwise a message describing the first failed
        /// check; a null input throws on the length test.
        /// </summary>
        public static string checkSnils(string val)
        {
            string patt;
            patt = "(\\d{3}-\\d{3}-\\d{3} \\d{2})|(\\d{3}-\\d{3}-\\d{3}-\\d{2})"; //14
            Regex rgx = new Regex(patt, RegexOptions.Compiled);
            // Length is tested before the mask, so a value of the wrong length gets the length
            // message even if it also fails the mask.
            if (val.Length != 14) return string.Format("Неверная длина {0} вместо {1} (значение должно состоять из цифр вида XXX-XXX-XXX-XX или XXX-XXX-XXX XX)",val.Length,14);
             // IsMatch is unanchored, so the exact length of 14 checked above is what keeps extra
             // characters out.
             if (!rgx.IsMatch(val)) return "Значение СНИЛС не проходит по маске, должно состоять из цифр вида XXX-XXX-XXX-XX или XXX-XXX-XXX XX";
            if (val == "000-000-000 00") return "СНИЛС не может быть = " + val;
            if (val == "000-000-000-00") return "СНИЛС не может быть = " + val;

            // Both separators split the value, so the last piece is always the two check digits,
            // for example "112-233-445 95" gives "95".
            string s2 = val.Split(" -".ToCharArray()).Last();
            int cs = int.Parse(s2);

            // Dropping the last three characters removes the separator and the check digits,
            // leaving nine digits once the dashes are stripped.
            string checkSumSrc = val.Substring(0, val.Length - 3);
            checkSumSrc = checkSumSrc.Replace("-", string.Empty);
            int ch = 0;
            // The first of the nine digits is weighted 9 and the last 1, so "112233445" sums to
            // 9+8+14+12+15+12+12+8+5 = 95.
            int mn = 9;
            foreach (char cl in checkSumSrc)
            {
                int clear_num = int.Parse(cl.ToString());
                int ins = clear_num * mn;
                ch += ins;
                mn--;
            }

            ch = snilsControlSumCheck(ch);
            if (ch != cs) return "Ошибка в контрольном разряде!";
            return null;
        }
    }
}

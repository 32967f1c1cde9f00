/*
 * Three-valued enumeration of font names, Tahoma being the default zero value.
 */
namespace CommonLib.html2pdf
{
    public enum FontName { Tahoma, Arial, Times}
}

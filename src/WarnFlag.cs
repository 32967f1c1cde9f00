/*
 * Three severity levels, each tagged with a Description attribute holding its display text.
 */
using System.ComponentModel;

namespace CommonLib
{
    public enum WarnFlag { [Description("Всё замечательно")]Info, 
                           [Description("Имеются предупреждения")]Warn,
                           [Description("Имеются ошибки")]Error }
}

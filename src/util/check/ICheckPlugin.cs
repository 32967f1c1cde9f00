/*
 * Contract pairing a string value, an object setter, a Req flag, a string-returning check and a
 * change event.
 */
using System;

namespace CommonLib.util.check
{
    public interface ICheckPlugin
    {
        event Action<ICheckPlugin> OnChange;
        bool Req { get; set; }
        string getValue();
        void setValue(object o);
        string check();
    }
}

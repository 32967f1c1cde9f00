namespace CommonLib.util
{
    /// <summary>
    /// Reports a text message along with max and val as progress.
    /// </summary>
    public delegate void ParDelegate(string s, int max, int val);
}

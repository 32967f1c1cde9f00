using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// Сообщения пользователю. Можно вызывать из любого потока.
    /// </summary>
    public static class Dialog
    {
        /// <summary>
        /// Показывает сообщение в окне; isError ставит значок ошибки вместо информационного.
        /// </summary>
        public static void Tell(string message, bool isError)
        {
            MessageBox.Show(message, Application.ProductName,
                MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}

namespace CommonLib.COD
{
    /// <summary>
    /// One received item from the exchange: receipt id, exchange id and the file name used there.
    /// </summary>
    public class IncomeMsg
    {

        string id;
        /// <summary>
        /// id приема
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        string exchangeId;
        /// <summary>
        /// id ЭО
        /// </summary>
        public string ExchangeId
        {
            get { return exchangeId; }
            set { exchangeId = value; }
        }
        string filename;
        /// <summary>
        /// Имя файла в ЭО
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Инициализация члена ответа
        /// </summary>
        /// <param name="id"></param>
        /// <param name="exchId"></param>
        /// <param name="filename"></param>
        public IncomeMsg(string id, string exchId, string filename)
        {
            Id = id;
            ExchangeId = exchId;
            Filename = filename; 
        }
        /// <summary>
        /// Возвращение строкового описания ответа
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the file name is shown, for example when the item appears in a list.
            return  Filename;
        }
    }
}

/*
 * Inserts one message record into the mail table through a DinamicSQLGeneric instance, with the
 * receive time taken from the database server's getDate().
 */
using CommonLib.SQL;

namespace CommonLib.util
{
    public static class SoedHelper
    {

        public static int sendToMail(DinamicSQLGeneric sql, string mailFrom, string mailFromName, string mailTo, string subj, bool unread, string contPureName, string msgid, string xMsgid, byte[] content, long size, long sndid, long rcvid)
        {       

            string q = "insert into mail (\r\nmail_from, mail_fromname, mail_to, mail_received, mail_subject, mail_filename, mail_err_code, mail_msg_id, mail_orig_msg_id, mail_content, mail_snd_abn_id, \r\nmail_rcv_abn_id, mail_size, mail_unread)" +
                  "                    values (\r\n@par1, @par2, @par3, getDate(), @par4, @par5, @par6, @par7 ,@par8, @par9, @par10, @par11, @par12, @par13)";

            // The array order follows @par1 to @par13: subj fills mail_subject, contPureName
            // mail_filename, the literal 0 mail_err_code, then sndid, rcvid, size and unread fill
            // the last four columns; size comes after rcvid here though it precedes them in the
            // method signature.
            int r = sql.ExecuteNonQuery(q, new object[] { mailFrom, mailFromName, mailTo, 
                subj, 
                contPureName,
                0, msgid, xMsgid, content,
                sndid,
                rcvid,
                size,
                unread });



            return r;
        }




    }
}

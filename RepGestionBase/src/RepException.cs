/*
 * Wraps a received RepMessage in an exception. It keeps the message itself and, when its StrErr
 * text parses as XML, the structured RepError. The exception text comes from Format, which prefers
 * RepError fields and falls back to StrErr, then to the answer code.
 */
using System;
using RepClient;

namespace RepGestionBase
{
    public class RepException : Exception
    {
        public RepMessage DistantMsg;
        public RepCommon.RepError RepError;

        public RepException(RepMessage ErrMsg)
            : base(RepException.Format(ErrMsg))
        {
            DistantMsg = ErrMsg;
            // A parse failure is swallowed and leaves RepError null, so GetFormated falls back to
            // the plain message.
            try
            {
                RepError = TemplateObjet.SerializableXml<RepCommon.RepError>.LoadFromXML(ErrMsg.StrErr);
            }
            catch
            { }
        }

        private static string Format(RepMessage Message)
        {
            try
            {
                RepCommon.RepError repError = TemplateObjet.SerializableXml<RepCommon.RepError>.LoadFromXML(Message.StrErr);
                if (repError != null)
                {
                    // A base error with a known type gives the type text plus the raw text on a
                    // second line; any other error gives the raw text only.
                    if (repError.BaseError)
                    {
                        if (repError.BaseTypeError != RepCommon.StringSQL.SqlCommonError.NoError)
                            return repError.BaseStringError + "\n" + repError.BaseStringRawError;
                        else
                            return repError.BaseStringRawError;

                    }
                    else
                        return repError.BaseStringRawError;
                }
            }
            catch { }
            // Reached when parsing throws or yields null; an empty StrErr gives the text of
            // AnswerCode instead.
            if (Message.StrErr != "")
                return Message.StrErr;
            else
                return Message.AnswerCode.ToString();
        }



        /// <summary>
        /// With no RepError, the prefix is added once in front of the whole message; otherwise
        /// RepError formats itself.
        /// </summary>
        public string GetFormated(string StartOfEachLine)
        {
            if (RepError == null)
                return StartOfEachLine + Message;
            return RepError.GetFormated(StartOfEachLine);
        }
    }
}

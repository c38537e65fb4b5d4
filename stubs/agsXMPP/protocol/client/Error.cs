/*
 * Stands in for the agsXMPP library: the stanza error, with its type attribute, its defined
 * condition (a child in the stanzas namespace) and its optional text.
 */
using System;
using System.Linq;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public enum ErrorType
    {
        cancel,
        @continue,
        modify,
        auth,
        wait
    }

    public enum ErrorCondition
    {
        BadRequest,
        Conflict,
        FeatureNotImplemented,
        Forbidden,
        Gone,
        InternalServerError,
        ItemNotFound,
        JidMalformed,
        NotAcceptable,
        NotAllowed,
        NotAuthorized,
        NotModified,
        PaymentRequired,
        RecipientUnavailable,
        Redirect,
        RegistrationRequired,
        RemoteServerNotFound,
        RemoteServerTimeout,
        ResourceConstraint,
        ServiceUnavailable,
        SubscriptionRequired,
        UndefinedCondition,
        UnexpectedRequest
    }

    public class Error : Element
    {
        public Error()
        {
            TagName = "error";
            Namespace = Uri.CLIENT;
        }

        public string ErrorText
        {
            get
            {
                var e = SelectSingleElement("text", Uri.STANZAS);
                return e != null ? e.Value : null;
            }
        }

        /// <summary>
        /// The type attribute; a missing or unknown one reads as cancel.
        /// </summary>
        public ErrorType Type
        {
            get
            {
                ErrorType t;
                var v = GetAttribute("type");
                return v != null && Enum.TryParse(v, false, out t) ? t : ErrorType.cancel;
            }
        }

        /// <summary>
        /// The condition child ("item-not-found" reads as ItemNotFound); a missing or unknown one
        /// reads as UndefinedCondition.
        /// </summary>
        public ErrorCondition Condition
        {
            get
            {
                ErrorCondition c;
                var e = ChildElements.FirstOrDefault(x => x.Namespace == Uri.STANZAS && x.TagName != "text");
                if (e != null && Enum.TryParse(e.TagName.Replace("-", ""), true, out c))
                    return c;
                return ErrorCondition.UndefinedCondition;
            }
        }
    }
}

using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evrolor.OnlineConsultant.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет описание ошибки.
    /// Абстрактное представление <see cref="XmppException"/>.
    /// </summary>
    [DataContract]
    public class ErrorData: ICloneable {
        #region Свойства

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public ErrorType Type { get; set; }

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public ErrorCondition Condition { get; set; }

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        [DataMember]
        public String Text { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Create instance of ErrorData from Error node.
        /// </summary>
        /// <param name="error">Error node or null.</param>
        /// <remarks>
        /// Method return null if error null.
        /// Method return ErrorData.UndefinedCondition if error unavailable.
        /// </remarks>
        internal static ErrorData Convert(agsXMPP.protocol.client.Error error) {
            // проверяем переданный экземпляр
            if (error == null) return null;

            // создаем объект для сериализации
            var e = new ErrorData { Text = error.ErrorText };

            // формируем содержимое для ответа
            switch (error.Type) {
                // Only modify, wait and continue are mapped one to one; every other agsXMPP type,
                // cancel included, falls to the default branch below.
                case agsXMPP.protocol.client.ErrorType.modify:
                    e.Type = ErrorType.Modify;
                    break;

                case agsXMPP.protocol.client.ErrorType.wait:
                    e.Type = ErrorType.Wait;
                    break;

                    case agsXMPP.protocol.client.ErrorType.@continue:
                    e.Type = ErrorType.Continue;
                    break;

                    // cancel - значение по-умолчанию
                    default:
                    // Cancel is the fallback, so an unrecognized or future error type is reported
                    // to callers as Cancel rather than dropped.
                    e.Type = ErrorType.Cancel;
                    break;
            }

            // формируем причину ошибки
            switch (error.Condition) {
                // Conditions not listed here reach the default branch and become
                // UndefinedCondition, so adding a condition means adding both a case and an
                // ErrorCondition member.
                case agsXMPP.protocol.client.ErrorCondition.InternalServerError:
                    e.Condition = ErrorCondition.InternalServerError;
                    break;

                case agsXMPP.protocol.client.ErrorCondition.ItemNotFound:
                    e.Condition = ErrorCondition.ItemNotFound;
                    break;

                // JidMalformed sets nothing, so Condition keeps the enum default value of a
                // freshly built ErrorData instead of UndefinedCondition.
                case agsXMPP.protocol.client.ErrorCondition.JidMalformed:
                    break;

                case agsXMPP.protocol.client.ErrorCondition.NotAcceptable:
                    e.Condition = ErrorCondition.NotAcceptable;
                    break;

                case agsXMPP.protocol.client.ErrorCondition.NotAllowed:
                    e.Condition = ErrorCondition.NotAllowed;
                    break;

                case agsXMPP.protocol.client.ErrorCondition.RecipientUnavailable:
                    e.Condition = ErrorCondition.RecipientUnavailable;
                    break;

                case agsXMPP.protocol.client.ErrorCondition.ServiceUnavailable:
                    e.Condition = ErrorCondition.ServiceUnavailable;
                    break;

                    case agsXMPP.protocol.client.ErrorCondition.UndefinedCondition:
                    // предполагается, что сервер всегда сообщает
                    // конкретную причину ошибки. Поэтому не расходуем
                    // объем траффика на передачу этих значений.
                    // FeatureNotImplemented, Forbidden,
                    // PolicyViolation, Redirect и т.д.

                    // в случае но неизвестной ошибки типом ошибки будет
                    // неопределенная причина.
                    default:
                    e.Condition = ErrorCondition.UndefinedCondition;
                    break;
            }

            // возвращаем объект
            return e;
        }

        /// <summary>
        /// Create instance of ErrorData from Error node.
        /// </summary>
        /// <param name="error">Error node or null.</param>
        /// <remarks>
        /// Method return null if error null.
        /// Method return ErrorData.UndefinedCondition if error unavailable.
        /// </remarks>
        internal static ErrorData Convert(XElement error) {
            // проверяем переданный экземпляр
            if (error == null) return null;

            // создаем объект для сериализации
            var e = new ErrorData();

            // формируем содержимое для ответа
            var text = error.Element(XName.Get("text", "urn:ietf:params:xml:ns:xmpp-stanzas"));
            // A missing text child leaves Text null; the stanza-error namespace must match exactly
            // or the element is not found.
            if (text != null) e.Text = text.Value;

            // формируем причину ошибки
            if (error.Element(XName.Get("internal-server-error", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.InternalServerError;
            else if (error.Element(XName.Get("item-not-found", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.ItemNotFound;
            else if (error.Element(XName.Get("not-acceptable", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.NotAcceptable;
            else if (error.Element(XName.Get("not-allowed", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.NotAllowed;
            else if (error.Element(XName.Get("recipient-unavailable", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.RecipientUnavailable;
            else if (error.Element(XName.Get("service-unavailable", "urn:ietf:params:xml:ns:xmpp-stanzas")) != null)
                e.Condition = ErrorCondition.ServiceUnavailable;

                // предполагается, что сервер всегда сообщает
                // конкретную причину ошибки. Поэтому не расходуем
                // объем траффика на передачу этих значений.
                // FeatureNotImplemented, Forbidden,
                // PolicyViolation, Redirect и т.д.

                // в случае но неизвестной ошибки типом ошибки будет
                // неопределенная причина.
            else
                e.Condition = ErrorCondition.UndefinedCondition;

            // получаем атрибут
            var type = error.Attribute("type");
            // When the type attribute is absent no branch runs and Type keeps the enum default
            // value; only a present but unknown value becomes Cancel.
            if (type != null)
                switch (type.Value) {
                    // Matching is case-sensitive, so "Modify" falls to Cancel.
                    case "modify":
                        e.Type = ErrorType.Modify;
                        break;

                    case "wait":
                        e.Type = ErrorType.Wait;
                        break;

                    case "continue":
                        e.Type = ErrorType.Continue;
                        break;

                    case "execution-failed":
                        e.Type = ErrorType.ExecutionFailed;
                        break;

                    case "session":
                        e.Type = ErrorType.Session;
                        break;

                    case "session-not-found":
                        e.Type = ErrorType.SessionNotFound;
                        break;

                        // cancel - значение по-умолчанию
                        default:
                        e.Type = ErrorType.Cancel;
                        break;
                }

            // возвращаем объект
            return e;
        }

        /// <inheritdoc/>
        public override string ToString() {
            // The text form is the JSON of the data members, with Type and Condition written as
            // enum names by StringEnumConverter.
            return SafeJsonSerializer.Serialize(this);
        }

        /// <inheritdoc/>
        public virtual object Clone() {
            // MemberwiseClone is enough because every field is an enum or an immutable string.
            return MemberwiseClone();
        }

        #endregion
    }
}

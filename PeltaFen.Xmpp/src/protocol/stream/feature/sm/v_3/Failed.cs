/*
 * Models the version-3 stream management failed element and maps its error child to agsXMPP's
 * ErrorCondition. The connection raises its error event with this element, and handlers read
 * Condition. Reading looks for known condition children by name in a fixed order. Writing adds one
 * empty child in the stanza error namespace for the chosen condition.
 */
using System;
using agsXMPP.protocol.client;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream management "failed" response.
    /// </summary>
    public class Failed : SmError
    {
        /// <summary>
        ///   Creates a new failed-element.
        /// </summary>
        public Failed ()
        {
            // The factory maps this same tag and namespace to this type, so received failed
            // elements arrive as Failed and reach the connection's error branch.
            TagName = "failed";
            Namespace = Uri.SM_V3;
        }

        /// <summary>
        ///   <see cref="ErrorCondition"/> for the failure.
        /// </summary>
        public ErrorCondition Condition
        {
            // Checks children by tag name only, in this order, and returns the first match; for
            // example, conflict and gone children together give Conflict, because conflict is
            // tested first.
            get
            {
                // Each test checks presence only; any text inside the condition child is ignored.
                if (HasTag ("bad-request"))
                    return ErrorCondition.BadRequest;

                // Conflict is tested before gone, not-allowed and the rest, so it wins any overlap
                // with them.
                if (HasTag ("conflict"))
                    return ErrorCondition.Conflict;

                if (HasTag ("feature-not-implemented"))
                    return ErrorCondition.FeatureNotImplemented;

                if (HasTag ("forbidden"))
                    return ErrorCondition.Forbidden;

                if (HasTag ("gone"))
                    return ErrorCondition.Gone;

                if (HasTag ("internal-server-error"))
                    return ErrorCondition.InternalServerError;

                if (HasTag ("item-not-found"))
                    return ErrorCondition.ItemNotFound;

                if (HasTag ("jid-malformed"))
                    return ErrorCondition.JidMalformed;

                if (HasTag ("not-acceptable"))
                    return ErrorCondition.NotAcceptable;

                if (HasTag ("not-allowed"))
                    return ErrorCondition.NotAllowed;

                // not-authorized and not-allowed are different tag names, each tested on its own.
                if (HasTag ("not-authorized"))
                    return ErrorCondition.NotAuthorized;

                if (HasTag ("not-modified"))
                    return ErrorCondition.NotModified;

                if (HasTag ("payment-required"))
                    return ErrorCondition.PaymentRequired;

                if (HasTag ("recipient-unavailable"))
                    return ErrorCondition.RecipientUnavailable;

                if (HasTag ("redirect"))
                    return ErrorCondition.Redirect;

                if (HasTag ("registration-required"))
                    return ErrorCondition.RegistrationRequired;

                if (HasTag ("remote-server-not-found"))
                    return ErrorCondition.RemoteServerNotFound;

                if (HasTag ("remote-server-timeout"))
                    return ErrorCondition.RemoteServerTimeout;

                if (HasTag ("resource-constraint"))
                    return ErrorCondition.ResourceConstraint;

                // Tested after resource-constraint, so an element with both children yields
                // ResourceConstraint.
                if (HasTag ("service-unavailable"))
                    return ErrorCondition.ServiceUnavailable;

                if (HasTag ("subscription-required"))
                    return ErrorCondition.SubscriptionRequired;

                if (HasTag ("undefined-condition"))
                    return ErrorCondition.UndefinedCondition;

                // This is the last named check; when nothing matched, the code below returns
                // UndefinedCondition, the same as for an explicit undefined-condition child, so
                // callers cannot tell the two apart.
                if (HasTag ("unexpected-request"))
                    return ErrorCondition.UnexpectedRequest;

                // Fallback
                return ErrorCondition.UndefinedCondition;
            }
            // Writes the child for the given condition but does not remove a child of another
            // name, so after two different sets the getter reports whichever one it checks first.
            set
            {
                // A value with no case below adds nothing, and reading then gives
                // UndefinedCondition unless another condition child exists.
                switch (value)
                {
                    case ErrorCondition.BadRequest:
                        // Every case uses the stanza error namespace and an empty body; setting
                        // BadRequest and then reading returns BadRequest.
                        SetTag ("bad-request", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.Conflict:
                        SetTag ("conflict", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.FeatureNotImplemented:
                        SetTag ("feature-not-implemented", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.Forbidden:
                        SetTag ("forbidden", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    // The round trip holds for each case, because each case writes the tag name
                    // the getter tests for that condition.
                    case ErrorCondition.Gone:
                        SetTag ("gone", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.InternalServerError:
                        SetTag ("internal-server-error", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.ItemNotFound:
                        SetTag ("item-not-found", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.JidMalformed:
                        SetTag ("jid-malformed", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.NotAcceptable:
                        SetTag ("not-acceptable", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.NotAllowed:
                        SetTag ("not-allowed", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.NotAuthorized:
                        SetTag ("not-authorized", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.NotModified:
                        SetTag ("not-modified", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.PaymentRequired:
                        SetTag ("payment-required", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.RecipientUnavailable:
                        SetTag ("recipient-unavailable", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    // Written empty, with no redirect target; the getter needs only the element to
                    // be present.
                    case ErrorCondition.Redirect:
                        SetTag ("redirect", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.RegistrationRequired:
                        SetTag ("registration-required", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.RemoteServerNotFound:
                        SetTag ("remote-server-not-found", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.RemoteServerTimeout:
                        SetTag ("remote-server-timeout", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.ResourceConstraint:
                        SetTag ("resource-constraint", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.ServiceUnavailable:
                        SetTag ("service-unavailable", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.SubscriptionRequired:
                        SetTag ("subscription-required", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    // The explicit form of the getter's fallback value.
                    case ErrorCondition.UndefinedCondition:
                        SetTag ("undefined-condition", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;

                    case ErrorCondition.UnexpectedRequest:
                        SetTag ("unexpected-request", string.Empty, "urn:ietf:params:xml:ns:xmpp-stanzas");
                        break;
                }
            }
        }
    }
}

/*
 * String constants for the stream management namespaces, unversioned and versions one to three.
 */
using System;

namespace PeltaFen.Xmpp
{
    public class Uri
    {
        public const string SM = "urn:xmpp:sm";
        public const string SM_V1 = "urn:xmpp:sm:1";
        public const string SM_V2 = "urn:xmpp:sm:2";
        public const string SM_V3 = "urn:xmpp:sm:3";
    }
}

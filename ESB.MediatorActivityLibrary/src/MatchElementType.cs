/*
 * Declares the kinds of message element that can be chosen for matching against an incoming
 * service message.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using System.Xml.XPath;
using System.ServiceModel.Channels;
using ESB;
using System.ComponentModel.Design;
using System.IdentityModel.Claims;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// None comes first, so it is the value zero, which is also the default of any uninitialised
    /// field of this type.
    /// </summary>
    public enum MatchElementType
    {
        None,
        Root,
        Header,
        Body,
        Action,
        EnvelopeVersion,
        IsFault,
        IdentityClaimType
    }
}

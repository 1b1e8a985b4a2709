/*
 * Marker attribute for methods, repeatable and not inherited, flagged as implicitly used.
 */
using common.Properties;
using System;

namespace common.ServicePort
{
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public class ServicePortRegistrationAttribute : Attribute
    {
    }
}

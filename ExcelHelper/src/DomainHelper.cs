/*
 * Creates a named AppDomain that shares the current domain's base directory and carries host
 * evidence placing it in the MyComputer security zone.
 */
using System;
using System.Security;
using System.Security.Policy;

namespace ExcelHelper
{
    public static class DomainHelper
    {
        public static AppDomain CreateDomain(string domainName)
        {
            AppDomainSetup adSetup = new AppDomainSetup();
            adSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            Evidence evidence = new Evidence();
            evidence.AddHost(new Zone(SecurityZone.MyComputer)); // AddHostEvidence<T> is missing under Mono
            return AppDomain.CreateDomain(domainName, evidence, adSetup);
        }
    }
}

/*
 * Prints usage text for the client API, then uses reflection to list the public instance methods
 * that APIClient itself declares, sorted by name. Each entry shows the method's
 * DescriptionAttribute text and its parameter names and types. Every line is written to the
 * pipeline as a separate string object, so callers receive a sequence of strings rather than one
 * formatted block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Management.Automation;
using System.ComponentModel;

namespace GAPPowerShellNP
{
    /// <summary>
    /// Displays information about API methods
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "GAPClientHelp")]
    public class GetGAPClientHelpCmdlet : Cmdlet
    {
        #region Protected Methods

        protected override void ProcessRecord()
        {
            // Only APIClient is inspected, and inherited members are excluded below, so methods
            // from a base class never appear in the list.
            Type apiType = typeof(APIClient);

            this.WriteObject("Interacting with the GAP API Using Windows PowerShell");
            this.WriteObject("The GAP PowerShell module provides a seamless way to interact with the GAP API directly from PowerShell, leveraging the built-in support for the .NET framework. This makes PowerShell an ideal environment for automating GAP-related tasks or exploring the functionality provided by the API.");
            this.WriteObject("The GAP PowerShell module is installed at the following location:");
            this.WriteObject(@"    C:\Program Files (x86)\Obtanix\GAP4\PowerShell\GAPPowerShellNP.dll");
            this.WriteObject("To use the API, GAPPowerShellNP.dll must be loaded into PowerShell to make cmdlets available.");
            this.WriteObject("The following script demonstrates how to start an instance of GAP for a specific project and interact with it:");
            this.WriteObject(@"    Import-Module ""C:\Program Files (x86)\Obtanix\GAP4\PowerShellNP\GAPPowerShellNP.dll""");
            this.WriteObject(@"    $gap = Start-GAPClient ""gapProjectName.gap4""");
            this.WriteObject(@"    $gap.GotoBlock(""CAT1.AND"")");
            this.WriteObject("$gap contains a GAP client object that allows the user to invoke various API methods available in the GAP PowerShell module.");
            // A rule of 40 dashes separates the introduction, the heading and each method entry.
            this.WriteObject(new string('-', 40));
            this.WriteObject("The 'Get-GAPClientHelp' cmdlet provides detailed information about the methods available on the GAP client object.");
            this.WriteObject("List of avaliable GAP client methods:");
            this.WriteObject(new string('-', 40));

            // Get all public instance methods (BindingFlags.DeclaredOnly only gets methods declared in APIClient, not inherited)
            MethodInfo[] methods = apiType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            // Sorting methods
            var sortedMethods = methods.OrderBy(method => method.Name).ToArray();

            // Overloads share a name, so each one appears as its own entry next to the others,
            // because OrderBy is stable and keeps the order in which reflection returned them.
            foreach (MethodInfo method in sortedMethods)
            {
                this.WriteObject($"Method: {method.Name}");

                // Get the Description from the DescriptionAttribute
                DescriptionAttribute descAttr = method.GetCustomAttribute<DescriptionAttribute>();
                // Methods without a DescriptionAttribute get no Description line, only their name
                // and any parameters.
                if (descAttr != null)
                {
                    this.WriteObject($"  Description: {descAttr.Description}");
                }

                // List the parameters, if any
                ParameterInfo[] parameters = method.GetParameters();
                // Parameterless methods omit the Parameters heading entirely.
                if (parameters.Length > 0)
                {
                    this.WriteObject("  Parameters:");
                    // Display each parameter
                    foreach (var param in parameters)
                    {
                        // ParameterType.Name is the short type name without its namespace, so a
                        // string parameter prints as String and a generic list as List`1.
                        this.WriteObject($"    - {param.Name} ({param.ParameterType.Name})");
                    }
                }

                // Add a separator between methods
                this.WriteObject(new string('-', 40)); 
            }
        }

        #endregion
    }
}

// Example for FIM.Extensions.Common.Library: runs the .ps1 named on the command line through
// PowershellUtils, the other arguments being Name=Value parameters, and prints what it returns.
// Usage: mono RunScript.exe <script[.ps1]> [Name=Value ...]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using FIM.Extensions.Common.Library;

/// <summary>
/// Runs a script file named on the command line and prints what it returns. PowershellUtils
/// resolves the name, and the program exits with code 1 when that yields null; otherwise
/// PowershellUtils opens a runspace and loads the file. Each later argument becomes a string
/// parameter. The exit code follows ExecutePowershell's result: 0 on success, else 1.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        var utils = new PowershellUtils();
        string fileName = utils.resolvePSFileName(args[0]);
        if (fileName == null)
        {
            Console.Error.WriteLine("Script not found: " + args[0]);
            return 1;
        }
        Runspace runspace = utils.OpenRunSpace(null, null, null);
        PowerShell powershell = PowerShell.Create();
        powershell.Runspace = runspace;
        utils.AddScriptFromFile(fileName, ref powershell);
        for (int i = 1; i < args.Length; i++)
        {
            // The limit of 2 splits only at the first '=', so Filter=a=b gives Filter and a=b; an
            // argument without '=' has no second element, and reading parameter[1] throws.
            string[] parameter = args[i].Split(new[] { '=' }, 2);
            powershell.AddParameter(parameter[0], parameter[1]);
        }
        ICollection<PSObject> output = null;
        string message = null;
        bool succeeded = utils.ExecutePowershell(powershell, ref output, ref message);
        // A null output is treated as empty.
        foreach (PSObject result in output ?? new PSObject[0])
        {
            var table = result.BaseObject as Hashtable;
            if (table == null)
            {
                Console.WriteLine(result);
                continue;
            }
            foreach (DictionaryEntry entry in table)
            {
                Console.WriteLine(entry.Key + " = " + entry.Value);
            }
        }
        if (message != null)
        {
            Console.WriteLine(message);
        }
        runspace.Close();
        return succeeded ? 0 : 1;
    }
}

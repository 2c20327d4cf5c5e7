# Part of the System.Management.Automation stand-in: runs one Invoke of a PowerShell instance in pwsh.
# Reads the job (commands with their parameters) as JSON from standard input and prints one line,
# RESULT: followed by the output objects, error and warning messages and a terminating error as JSON.

# PowerShell 7 has no snap-ins and none is installed here: fail as Windows PowerShell does for a
# snap-in that is not installed, with a non-terminating error.
function Add-PSSnapin([Parameter(Position = 0)][string[]]$Name) {
    foreach ($n in $Name) { Write-Error "The Windows PowerShell snap-in '$n' is not installed on this computer." -Category InvalidArgument }
}

function ConvertTo-Parameter($value) {
    if ($value -is [System.Collections.IDictionary]) {
        return New-Object System.Management.Automation.PSCredential($value.UserName, (ConvertTo-SecureString $value.Password -AsPlainText -Force))
    }
    if ($value -is [array]) { return , @(foreach ($item in $value) { ConvertTo-Parameter $item }) }
    $value
}

# Hashtables, arrays, strings, numbers and booleans are kept; any other object comes back as its text.
function ConvertTo-Result($value) {
    if ($value -is [System.Management.Automation.PSObject]) { $value = $value.PSObject.BaseObject }
    if ($null -eq $value -or $value -is [string] -or $value -is [bool] -or $value -is [int] -or $value -is [long] -or $value -is [double]) { return $value }
    if ($value -is [System.Collections.IDictionary]) {
        $table = @{}
        foreach ($key in $value.Keys) { $table["$key"] = ConvertTo-Result $value[$key] }
        return $table
    }
    if ($value -is [System.Collections.IEnumerable]) { return , @(foreach ($item in $value) { ConvertTo-Result $item }) }
    "$value"
}

$job = [Console]::In.ReadToEnd() | ConvertFrom-Json -AsHashtable
$result = @{ Output = @(); Errors = @(); Warnings = @(); Failure = $null }
try {
    # One pipeline: & $command0 @parameters0 | & $command1 @parameters1 ...
    $stages = for ($i = 0; $i -lt $job.Commands.Count; $i++) {
        $command = $job.Commands[$i]
        $parameters = @{}
        foreach ($parameter in $command.Parameters) { $parameters[$parameter.Name] = ConvertTo-Parameter $parameter.Value }
        if ($command.IsScript) { Set-Variable "command$i" ([scriptblock]::Create($command.Text)) } else { Set-Variable "command$i" $command.Text }
        Set-Variable "parameters$i" $parameters
        "& `$command$i @parameters$i"
    }
    $records = & ([scriptblock]::Create($stages -join ' | ')) 2>&1 3>&1
    foreach ($record in $records) {
        if ($record -is [System.Management.Automation.ErrorRecord]) { $result.Errors += $record.Exception.Message }
        elseif ($record -is [System.Management.Automation.WarningRecord]) { $result.Warnings += $record.Message }
        else { $result.Output += , (ConvertTo-Result $record) }
    }
}
catch {
    $result.Failure = $_.Exception.Message
}
[Console]::Out.WriteLine('RESULT:' + (ConvertTo-Json -InputObject $result -Depth 32 -Compress))

/*
 * Holds a command name and an untyped parameter array, both nullable.
 */
using System.Text.Json.Serialization;

namespace ScuolaMobile.Models;

public class CSCommand
{
    public string? Command { get; set; }
    public object[]? Params { get; set; }

    public CSCommand()
    {
    }
}

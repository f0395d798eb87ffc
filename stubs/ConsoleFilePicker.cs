// Stand-in for MAUI's native file dialog (FilePicker.Default), which the plain net10.0 build of
// Microsoft.Maui.Essentials does not implement: it asks on the program's console for the paths,
// one line separated by ';'. An empty line, or the end of input, is a cancel.
namespace Microsoft.Maui.Storage;

public class ConsoleFilePicker : IFilePicker
{
    public async Task<FileResult> PickAsync(PickOptions options = null)
        => (await PickMultipleAsync(options))?.FirstOrDefault();

    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => Task.Run(() =>
    {
        Console.WriteLine("Select files: type their paths separated by ';', then Enter (empty to cancel).");
        var line = Console.ReadLine();
        return string.IsNullOrWhiteSpace(line)
            ? null
            : line.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(path => new FileResult(path));
    });
}

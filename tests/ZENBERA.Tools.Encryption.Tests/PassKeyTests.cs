/*
 * Checks that Continue on the PassKey step accepts the key only at 44 characters, showing it in
 * the header, and collapses the step either way.
 */
using Bunit;
using Xunit;
using ZENBERA.Tools.Encryption.Components.Pages;

namespace ZENBERA.Tools.Encryption.Tests;

public class PassKeyTests
{
    [Theory]
    [InlineData("MDEyMzQ1Njc4OWFiY2RlZjAxMjM0NTY3ODlhYmNkZWY=", true)]
    [InlineData("MDEyMzQ1Njc4OWFiY2RlZjAxMjM0NTY3ODlhYmNkZWY", false)]
    [InlineData("", false)]
    public void ContinueShowsTheKeyOnlyWhenItHas44Characters(string key, bool valid)
    {
        using var ctx = TestHost.Create("BOT.cer", TestHost.DownUrl(), TestHost.DownUrl());
        var page = ctx.Render<Decrypt>();

        page.Find("#accordionPassKey input").Input(key);
        page.Find("#btnPassKeyContinue").Click();

        var header = page.Find("#accordionPassKey .accordion-header");
        Assert.Equal(valid ? "images/check-circle-fill-valid.svg" : "images/x-circle-fill-invalid.svg", header.QuerySelector("img").GetAttribute("src"));
        // A rejected key shows the same text that ProcessFiles uses to block decryption.
        Assert.Equal(valid ? key : "Please enter PassKey.", header.QuerySelector(".badge").TextContent.Trim());
        ctx.JSInterop.VerifyInvoke("btnAccordianPassKeyCollapse");
    }
}

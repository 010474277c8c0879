/*
 * Tests of XMLHandling, which fills an event entry's signal name, status text and custom info for
 * an event code such as "172/3". It looks the code up in an event catalogue and translates the
 * keys it finds through a language resource file; both are found under the Events folder next to
 * the test assembly. The tests cover translated texts, keys missing from the resources, an empty
 * resource path, a code containing an apostrophe, and lookups in a catalogue created empty by
 * EventDispatcher.CreateEventFile.
 */
using System;
using System.IO;
using System.Xml;
using DRAVEVIO.FI.EventDispatcher;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Projectdata;
using Xunit;

public class XMLHandlingTests
{
    /// <summary>
    /// The folder of the assembly that defines PCMObjectType; the Events catalogue and resources
    /// must be deployed beside it.
    /// </summary>
    static readonly string Root = Path.GetDirectoryName(typeof(PCMObjectType).Assembly.Location);
    static readonly string Catalogue = Path.Combine(Root, "Events", "REBEventMonitoring.xml");
    static readonly string Texts = Path.Combine(Root, "Events", "Language support", "EN", "IEC", "REBEventMonitoring.resources");

    static XMLHandling Open(string xmlPath)
    {
        XMLHandling xml = new XMLHandling();
        // InitXMLHandling must run before GetEventTexts, which reads the catalogue and texts it
        // was given.
        xml.InitXMLHandling(xmlPath, Texts);
        return xml;
    }

    [Fact]
    public void EventTextsAreTranslatedOrLeftRaw()
    {
        PCMEventListEntry ev = new PCMEventListEntry();
        Assert.True(Open(Catalogue).GetEventTexts(ref ev, "172/3"));
        Assert.Equal("Breaker failure trip", ev.SignalName);
        Assert.Equal("On", ev.StatusText);
        Assert.Equal("Bay unit", ev.CustomInfoText);

        string small = Path.GetTempFileName();
        // A one-event catalogue whose keys are all absent from the resources.
        File.WriteAllText(small, "<EventDescriptions><Event code='1/1'><SignalName>NoSuchKey</SignalName>"
            + "<StatusText>NoSuchState</StatusText><CustomInfo>NoSuchInfo</CustomInfo></Event></EventDescriptions>");
        ev = new PCMEventListEntry();
        Assert.True(Open(small).GetEventTexts(ref ev, "1/1"));
        Assert.Equal("NoSuchKey", ev.SignalName);
        Assert.Equal("NoSuchState", ev.StatusText);
        // A custom info key with no translation gives an empty string, while signal name and
        // status keep the raw key.
        Assert.Equal("", ev.CustomInfoText);
        File.Delete(small);

        XMLHandling noTexts = new XMLHandling();
        // With an empty resource path no translation happens, so the raw catalogue key is
        // returned, "BreakerFailureTrip" rather than "Breaker failure trip".
        noTexts.InitXMLHandling(Catalogue, "");
        ev = new PCMEventListEntry();
        Assert.True(noTexts.GetEventTexts(ref ev, "172/3"));
        Assert.Equal("BreakerFailureTrip", ev.SignalName);
    }

    [Fact]
    public void CodeWithApostropheFails()
    {
        PCMEventListEntry ev = new PCMEventListEntry();
        // A code containing an apostrophe makes the lookup return false.
        Assert.False(Open(Catalogue).GetEventTexts(ref ev, "17'2"));
    }

    [Fact]
    public void CreatedEventFileLoadsEmpty()
    {
        string path = Path.GetTempFileName();
        // Overwrites the temporary file with an empty EventDescriptions root; the code argument
        // adds no child element.
        DRAVEVIO.FI.EventDispatcher.EventDispatcher.CreateEventFile(path, "172/3");
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        Assert.Equal("EventDescriptions", doc.DocumentElement.Name);
        Assert.False(doc.DocumentElement.HasChildNodes);

        PCMEventListEntry ev = new PCMEventListEntry();
        // Preset so the test can show that looking up a code absent from the catalogue returns
        // true and leaves the entry unchanged.
        ev.SignalName = "172/3";
        Assert.True(Open(path).GetEventTexts(ref ev, "172/3"));
        Assert.Equal("172/3", ev.SignalName);
        File.Delete(path);
    }
}

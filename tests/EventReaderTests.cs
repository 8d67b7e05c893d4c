/*
 * Checks how event rows and the particle constants table are read. Each load runs under the de-DE
 * culture, where the decimal separator is a comma, and the values must still parse as dot
 * decimals. The culture goes back to invariant right afterwards so that later code is unaffected.
 * The results are read from the particle systems manager, the time manager and the constants
 * manager.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class EventReaderTests
{
    [Fact]
    public void ReaderBuildsTracksInAscendingIdWithAnEndPointTheEventTimeSpanAndTableColours()
    {
        // Rows are out of track order, a type missing from the table (Zeta) is included, and a
        // trailing empty line is added. Tracks come back keyed in ascending id, -3, 1, 4, 7, and
        // indexed by type and by parent (tracks 4 and 7 have parent 1).
        var file = Play.Event("ReaderTracks",
            "-3,0,pi+,PXD,0,0,0,0.5,10,20,30,0.7",
            "4,1,e-,TOP,5,5,5,0.1,6,6,6,0.3",
            "1,0,e-,CDC,0,0,0,0.2,100,0,0,0.4",
            "1,0,e-,CDC,100,0,0,0.4,100,200,0,0.9",
            "1,0,e-,ECL,100,200,0,0.9,100,200,300,1.5",
            "7,1,Zeta,ECL,0,0,0,0.3,0,0,1,0.35",
            "");
        var play = new Play(Play.Event("ReaderBefore", "1,0,e-,CDC,0,0,0,0,100,0,0,1"), file).Start();
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Utility.GetEventManager().LoadEvent("ReaderTracks");
        play.Loaded();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var systems = Utility.GetParticleSystemsManager();

        Assert.Equal(new[] { -3, 1, 4, 7 }, systems.ParticleDataByTrackId.Keys);
        Assert.Equal(new[] { 1, 4 }, systems.ParticlesDataByType["e-"].Select(p => p.TrackId));
        Assert.Equal(new[] { 4, 7 }, systems.ParticlesDataByParentTrackId[1].Select(p => p.TrackId));
        // Track 1's three rows give four measurements: the first row's start, then each row's end.
        // The time stamps are 0.2, 0.4, 0.9, 1.5, and positions are scaled by 0.001, so
        // 100,200,300 becomes (0.1,0.2,0.3).
        var track = systems.ParticleDataByTrackId[1];
        Assert.Equal(new[] { 0.2f, 0.4f, 0.9f, 1.5f }, track.MeasurementTimeStamps);
        Assert.All(track.Measurements, m => Assert.Equal(1, m.TrackId));
        Assert.Equal("ECL", track.Measurements[3].DetectorName);
        Near.Point(new Vector3(0.1f, 0.2f, 0.3f), track.Measurements[3].Position);
        Near.Point(new Vector3(0.1f, 0.2f, 0), track.Measurements[2].Position);
        Near.Point(new Vector3(0.1f, 0.2f, 0.3f), track.FinalPosition);
        Assert.Equal(0.2f, track.FirstTime);
        Assert.Equal(1.5f, track.LastTime);
        Near.Point(new Vector3(0.01f, 0.02f, 0.03f), systems.ParticleDataByTrackId[-3].FinalPosition);
        // e- takes its table colour, while the unlisted Zeta gets magenta with alpha 0.2.
        Assert.Equal(new Color(1, 230 / 255f, 0, 1), track.SpriteColor);
        Assert.Equal(new Color(1, 0, 1, 0.2f), systems.ParticleDataByTrackId[7].SpriteColor);

        var time = Utility.GetTimeManager();
        // The start and current time are the earliest row time, 0.1 from track 4. The end time is
        // the latest, 1.5, plus 10.
        Assert.Equal(0.1f, time.GetStartTime());
        Assert.Equal(0.1f, time.GetCurrentTime());
        Assert.Equal(1.5f + 10f, time.GetEndTime());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ConstantsTableFallsBackToTheAbbreviationKeepsTheFirstRowOfAFullTypeAndIgnoresCase()
    {
        new Play().Start();
        var constants = Utility.GetParticleConstantsManager();
        // X has no full type, so its abbreviation is the key and the name. Y has no friendly name,
        // so it shows "Y". W repeats Zfull, and the first row's "zed" and colour are kept. Lookups
        // ignore case, and colours are 0–255 divided by 255.
        constants.ParticleConstantsDataFile = new TextAsset(
            "id,abbreviatedType,particleType,friendlyName,mass,charge,pdgCode,red,green,blue\n" +
            "1,X,,,1,0,0,255,128,00\n" +
            "2,Y,Yfull,,0.5,-1,0,255,255,5\n" +
            "3,Z,Zfull,zed,0,1,0,10,20,30\n" +
            "4,W,Zfull,double,0,1,0,0,0,0\n");
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        constants.LoadData();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal("X", constants.GetFriendlyNameByParticleType("x"));
        Assert.Equal("Y", constants.GetFriendlyNameByParticleType("YFULL"));
        Assert.Equal("zed", constants.GetFriendlyNameByParticleType("zfull"));
        Assert.Equal(-1f, constants.GetChargeByParticleType("yFull"));
        Assert.Equal(new Color(1, 128 / 255f, 0, 1), constants.GetColorByParticleType("X"));
        Assert.Equal(new Color(1, 1, 5 / 255f, 1), constants.GetColorByParticleType("Yfull"));
        Assert.Equal(0.5f, constants.ParticleConstantDataByType["Yfull"].Mass);
        Assert.Equal(new Color(10 / 255f, 20 / 255f, 30 / 255f, 1), constants.GetColorByParticleType("Zfull"));
        // A type missing from the table falls back to magenta with alpha 0.2, a null friendly name
        // and charge 0.
        Assert.Equal(new Color(1, 0, 1, 0.2f), constants.GetColorByParticleType("e-"));
        Assert.Null(constants.GetFriendlyNameByParticleType("e-"));
        Assert.Equal(0f, constants.GetChargeByParticleType("e-"));
        Assert.Empty(EngineHost.Exceptions);
    }
}

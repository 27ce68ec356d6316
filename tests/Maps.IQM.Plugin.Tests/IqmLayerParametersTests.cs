/*
 * Checks ResultFilePath handling of IqmLayerParameters.CreateOrUpdateResult in a fresh folder. A
 * first call only points ResultFilePath at graf.cvs there and creates no file. Once graf.cvs
 * exists, a second call keeps that path but moves the earlier contents into a single graf_*.cvs
 * file, leaving graf.cvs absent.
 */
using System.IO;
using Maps.IQM.Plugin.Manager;
using Xunit;

namespace Maps.IQM.Plugin.Tests
{
    public class IqmLayerParametersTests
    {
        [Fact]
        public void CreateOrUpdateResultArchivesAnEarlierResultFile()
        {
            // A new empty temporary folder, so GetFiles sees only files that CreateOrUpdateResult
            // makes or moves.
            string tiles = Directory.CreateTempSubdirectory().FullName;
            string result = Path.Combine(tiles, "graf.cvs");
            var parameters = new IqmLayerParameters();

            parameters.CreateOrUpdateResult(tiles);
            Assert.Equal(result, parameters.ResultFilePath);
            Assert.Empty(Directory.GetFiles(tiles));

            File.WriteAllText(result, "tile_000.pgm,0.9\n");
            parameters.CreateOrUpdateResult(tiles);
            Assert.Equal(result, parameters.ResultFilePath);
            Assert.False(File.Exists(result));
            string archived = Assert.Single(Directory.GetFiles(tiles, "graf_*.cvs"));
            Assert.Equal("tile_000.pgm,0.9\n", File.ReadAllText(archived));
        }
    }
}

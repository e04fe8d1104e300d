using System.IO;

using _7DaysToDie_ExtraMod;

using UnityEngine;

using Xunit;

namespace Tests
{
    public class CrawlerTests : ModTest
    {
        [Fact]
        public void TheCrawlerReturnsNothingForAnEmptyPathAndFindsAPlantedOne()
        {
            Assert.Empty(new GameCrawler<Sprite>("nothing/here").CreateCrawler());

            // A real search of every name of five and six letters, twice: under the start path
            // and under the path found. It logs its progress every 500 names.
            Resources.assets["crawl/bcdef/icon"] = new Sprite();
            System.Console.SetOut(TextWriter.Null);
            try
            {
                Assert.Equal(new[] { "crawl/bcdef" }, new GameCrawler<Sprite>("crawl").CreateCrawler());
            }
            finally
            {
                Resources.assets.Remove("crawl/bcdef/icon");
            }
        }
    }
}

/*
 * Checks the per-record conversion rules without any files. InitializeForRecordConversion loads
 * the two base dictionaries once. Each case builds a version 18 record with Record, converts it
 * with PopulateOutputBuffer and compares only the version 21 items it names, trimmed. It also
 * compares the manual reviews raised, written as section and title. Each Theory row gives the
 * version 18 items, the expected version 21 items and any expected reviews.
 */
using System.Linq;
using TNM9_Staging;
using Xunit;
using static nconv21.Tests.TestData;

namespace nconv21.Tests
{
    /// <summary>
    /// The 2021 conversion rules, one record at a time: version 18 items in, version 21 items and
    /// manual review items ("section title") out.
    /// </summary>
    public class PopulateOutputBufferTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test case, so every row starts with a fresh
        /// converter and an empty review list.
        /// </summary>
        private readonly NorthCon21 m_ncon = new NorthCon21();

        public PopulateOutputBufferTests()
        {
            // Both user dictionaries are empty, so only the base items are loaded.
            m_ncon.InitializeForRecordConversion(Dictionary18, "", Dictionary21, "");
        }

        private void AssertConverts(string sItems18, string sItems21, params string[] asManualReview)
        {
            AssertItems(sItems21, m_ncon.PopulateOutputBuffer(Record(sItems18)));
            // Titles are trimmed before comparing. An empty params array asserts that this record
            // raised no review at all.
            Assert.Equal(asManualReview, m_ncon.GetManualReview().Select(m => m.sSectionNumber + " " + m.sTitle.Trim()));
        }

        [Fact]
        public void PopulateOutputBuffer_ConvertsARecordAfterInitializeForRecordConversion()
        {
            // Items 20 and 390 come from Record's defaults. The maiden name 2390 moves to 2232 and
            // is emptied.
            AssertConverts("400=C509 522=8500 2390=SMITH", "20=00000001 390=20190315 400=C509 522=8500 2232=SMITH 2390=");
            // a type I record ends before item 2390: nothing is carried over from the record before
            AssertItems("2232=", m_ncon.PopulateOutputBuffer(Record("", 'I')));
        }

        /// <summary>
        /// The rows differ only in site and date: C473 turns 1 into 8, C490 keeps 1, and a 2021
        /// diagnosis leaves 1 unchanged.
        /// </summary>
        [Theory]
        [InlineData("3800=00421 400=C473 3927=1", "3927=8")]
        [InlineData("3800=00421 400=C490 3927=1", "3927=1")]
        [InlineData("3800=00421 400=C473 3927=1 390=20210101", "3927=1")]
        public void SchemaDiscriminator2_SoftTissueAbdomenAndThoracic(string sItems18, string sItems21)
        {
            AssertConverts(sItems18, sItems21);
        }

        /// <summary>
        /// For example, 00112 with 772=800 moves site C019 to C760 and logs 2.2, while 772=700
        /// changes nothing. The C541/8380/2 row sets 995=53 and empties 1060 with no review; with
        /// an edition given, the same record logs 5.00.
        /// </summary>
        [Theory]
        [InlineData("3800=00112 772=800 400=C019", "400=C760 772=800", "2.2 EOD Primary Tumor[772] and Oral Cavity, Head and Neck")]
        [InlineData("3800=00112 772=700 400=C019", "400=C019 772=700")]
        [InlineData("3800=00190 772=050", "772=050", "2.3 EOD Primary Tumor [772] and Appendix")]
        [InlineData("3800=00382 772=600", "772=750")]
        [InlineData("3800=00530 522=8380 523=2 772=100", "995=53", "2.5A EOD Primary Tumor [772] and Corpus Carcinoma and Carcinosarcoma")]
        [InlineData("400=C541 522=8380 523=2 995=XX", "995=53 1060=")]
        [InlineData("3800=00551 522=8441 523=2 772=100", "772=050 995=55")]
        [InlineData("3800=00553 522=8441 523=2 772=100", "772=100", "2.7A EOD Primary Tumor [772] and Fallopian Tube A")]
        [InlineData("3800=00553 772=200", "772=200", "2.7B EOD Primary Tumor [772] and Fallopian Tube B")]
        [InlineData("3800=00822 772=500 522=9734", "772=500 522=9732", "2.9 EOD Primary Tumor [772] and Plasma Cell Disorders")]
        public void EODPrimaryTumorRules(string sItems18, string sItems21, params string[] asManualReview)
        {
            AssertConverts(sItems18, sItems21, asManualReview);
        }

        /// <summary>
        /// In schema 00290, 776 values 20 and 30 swap in both directions.
        /// </summary>
        [Theory]
        [InlineData("3800=00060 774=000 3926=0", "774=000 3926=1", "2.A EOD Regional Nodes [774] and Cervical Lymph Nodes, Unknown Primary of Head and Neck")]
        [InlineData("3800=00671 774=400", "774=300", "2.B EOD Regional Nodes [774] and Melanoma Iris")]
        [InlineData("3800=00671 774=500", "774=300")]
        [InlineData("3800=00672 774=500", "774=300")]
        [InlineData("3800=00290 776=20", "776=30")]
        [InlineData("3800=00290 776=30", "776=20")]
        public void EODRegionalNodesAndMetsRules(string sItems18, string sItems21, params string[] asManualReview)
        {
            AssertConverts(sItems18, sItems21, asManualReview);
        }

        /// <summary>
        /// Mapped values depend on the schema: 3937=1 becomes 4 under 00360 but stays 1 under
        /// 00370. For the grade items, lower-case a and upper-case B become 1 and 2, and l becomes
        /// 9.
        /// </summary>
        [Theory]
        [InlineData("3800=00360 3937=1", "3937=4")]
        [InlineData("3800=00360 3937=3", "3937=5")]
        [InlineData("3800=00370 3937=1", "3937=1")]
        [InlineData("3800=00551 3836=02", "3836=1A")]
        [InlineData("3800=00551 3836=97", "3836=97")]
        [InlineData("3800=00360 3836=02", "3836=02")]
        [InlineData("3800=00551 3921=20", "3921=50")]
        [InlineData("3800=00552 3921=30", "3921=60")]
        [InlineData("3800=00553 3921=91", "3921=70")]
        [InlineData("3800=00551 3921=93", "3921=80")]
        [InlineData("3800=00690 3843=a 3844=B 3845=9", "3843=1 3844=2 3845=9")]
        [InlineData("3800=00710 3843=4 3844=5 3845=l", "3843=3 3844=4 3845=9")]
        public void SiteSpecificDataItemAndGradeRules(string sItems18, string sItems21)
        {
            AssertConverts(sItems18, sItems21);
        }

        /// <summary>
        /// Only histology 8543 with behavior 2 gives 48.1; behavior 3, or histology 8540 with a
        /// 2021 diagnosis, keeps XX.
        /// </summary>
        [Theory]
        [InlineData("400=C504 522=8543 523=2 995=XX", "995=48.1")]
        [InlineData("400=C504 522=8543 523=3 995=XX", "995=XX")]
        [InlineData("400=C504 522=8540 523=2 995=XX 390=20210101", "995=XX")]
        public void PagetDiseaseOfTheBreastInSitu(string sItems18, string sItems21)
        {
            AssertConverts(sItems18, sItems21);
        }

        [Theory]
        [InlineData("400=C541 522=8380 523=2 995=XX", "995=53", "5.00 TNM Edition, AJCC Staging and Corpus Carcinoma and Carcinosarcoma")]
        [InlineData("400=C570 522=8441 523=2 995=XX", "995=55", "6.0 TNM Edition, AJCC Staging and Ovary and Fallopian Tube")]
        [InlineData("400=C509 522=8540 523=2 995=48", "995=48", "7.0 TNM Edition, AJCC Staging and Paget Disease of Breast, Behavior In Situ")]
        public void TNMIsResetWhenAnEditionIsGiven(string sItems18, string sItems21, string sManualReview)
        {
            // Edition 08 and the T, N and M values are added to each record: T is emptied, N and M
            // become 99, the edition stays, and one review is logged.
            AssertConverts(sItems18 + " 1060=08 1001=T2 1004=2A 1014=2B", sItems21 + " 1060=08 1001= 1004=99 1014=99", sManualReview);
        }

        /// <summary>
        /// A 2020 diagnosis takes 2117, 2156 and 2158 from the TNM9_Stage constants and fixed
        /// placeholders for 2118, 2157 and 2159; a 2021 diagnosis leaves all six empty.
        /// </summary>
        [Theory]
        [InlineData("390=20200101", TNM9_Stage.SEER_VERSION, "1.99", TNM9_Stage.AJCC_VERSION, "08.XX.XX", TNM9_Stage.TNM_VERSION, "08.XX.XX.XXXX")]
        [InlineData("390=20210101", "", "", "", "", "", "")]
        public void VersionItemsAreSetFor2018To2020(string sItems18, string s2117, string s2118, string s2156, string s2157, string s2158, string s2159)
        {
            AssertConverts(sItems18, "2117=" + s2117 + " 2118=" + s2118 + " 2156=" + s2156 + " 2157=" + s2157 + " 2158=" + s2158 + " 2159=" + s2159);
        }

        /// <summary>
        /// 99 becomes 98 only when 1430 is 0; the third row shows that the rule applies to a 2017
        /// diagnosis too.
        /// </summary>
        [Theory]
        [InlineData("1506=99 1430=0", "1506=98")]
        [InlineData("1506=99 1430=1", "1506=99")]
        [InlineData("1506=99 1430=0 390=20170101", "1506=98")]
        public void RadiationModality99Becomes98WithNoReasonForNoRadiation(string sItems18, string sItems21)
        {
            AssertConverts(sItems18, sItems21);
        }

        [Fact]
        public void RecordsDiagnosedBefore2018KeepTheirStagingItems()
        {
            // These are the same schema, tumor and site as the 2.2 row, but diagnosed in 2017: the
            // site and edition stay, 2117 stays empty, and no review is logged.
            AssertConverts("390=20170601 3800=00112 772=800 400=C019 1060=08", "400=C019 772=800 1060=08 2117=");
        }
    }
}

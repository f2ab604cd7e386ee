/*
 * Reads a test-paper XML file into a Test object and fills the instructions window with its
 * question count, duration, total marks, pause and calculator icons, expiry date and remaining
 * attempts. The stored record for the paper's Id, fetched through DB_Helper, supplies the attempt
 * count and decides whether Start or Resume is shown. Start and Resume are disabled once the paper
 * has expired or no attempts remain. Any exception while reading or filling sets objTest to null
 * and TestPaperParseXml to "ParseFailed".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestPlayerInstructions.xaml
    /// </summary>
    public partial class TestPlayerInstructions : Window
    {
        public bool validTestPaper = false;
        /// <summary>
        /// Set to "ParseFailed" when ParseXML throws; otherwise it stays empty.
        /// </summary>
        public string TestPaperParseXml = "";

        SHIELD.TestPaper.Test objTest = null;

        /// <summary>
        /// Stored record for this paper; it stays null when the database has no entry, and that
        /// null selects the Start button.
        /// </summary>
        PELRARA.TESTS_TABLE tt = null;

        public TestPlayerInstructions(String decryptedXmlFile)
        {

            InitializeComponent();
            // The argument is opened as a file path or URI by XmlTextReader, not parsed as XML
            // text.
            ParseXML(decryptedXmlFile);
        }

        private void ParseXML(string path)
        {
            try
            {

                XmlSerializer serializer = new XmlSerializer(typeof(SHIELD.TestPaper.Test), new XmlRootAttribute("Test"));
                // Setting XmlResolver to null stops the reader from fetching external resources
                // that the document refers to.
                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(path) { XmlResolver = null })
                    objTest = (SHIELD.TestPaper.Test)serializer.Deserialize(reader);

                // A paper with zero questions leaves every field at its XAML default and does not
                // flag a failure; a missing Questions element throws and lands in the outer catch.
                if (objTest.Tests.TestPaper.Questions.Question.Count > 0)
                {
                    txtQuestions.Text = objTest.Tests.TestPaper.Questions.Question.Count.ToString();

                    // Convert.ToBoolean accepts "true" or "false" in any case and treats a null
                    // string as false; any other text throws FormatException, which ends in
                    // "ParseFailed".
                    if (Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming)) txtMinutes.Text = "-NA-";
                    else txtMinutes.Text = objTest.Tests.TestPaper.Duration;

                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.CanBePaused)) imgCanBePaused.Source = new BitmapImage(new Uri(@".\Images\nopause.png", UriKind.Relative));

                    txtTotalMarks.Text = objTest.Tests.TestPaper.TotalMarks;
                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.Calculator)) imgcalculator.Source = new BitmapImage(new Uri(@".\Resources\Pictures\nocalculator.png", UriKind.Relative)); 
                    // The expiry must be month first, then day, then a four-digit year, with one
                    // or two digits allowed for month and day; any other shape throws and fails
                    // the whole parse.
                    DateTime ExpiryDate = DateTime.ParseExact(objTest.Tests.TestPaper.ExpiryDate, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                    txtValidTillDay.Text = ExpiryDate.Day.ToString() + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(ExpiryDate.Month) + " " + ExpiryDate.Year.ToString();
                    try
                    {
                        // Preset to "0" so that a failed database lookup below leaves zero
                        // attempts, which disables both buttons and turns the count red.
                        txtRemainingAttempt.Text = "0";
                        if(tt == null) tt = PELRARA.DB_Helper.getInstance().getTEST(objTest.Tests.TestPaper.Id);
                        // Remaining attempts are ExpiryCount minus AttemptedCount, so a limit of 3
                        // with 1 used shows 2; the result can be negative.
                        if (tt != null) txtRemainingAttempt.Text = Convert.ToString(Convert.ToInt32(objTest.Tests.TestPaper.ExpiryCount) - Convert.ToInt32(tt.AttemptedCount));
                        else txtRemainingAttempt.Text = objTest.Tests.TestPaper.ExpiryCount;
                    }
                    catch (Exception ex)
                    {
                        PELRARA.Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                    // With question-level timing, the duration line is skipped and the lines below
                    // are appended to whatever text the block already holds.
                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming)) tbInstructionText.Text = "Total duration for the test : " + objTest.Tests.TestPaper.Duration + " minutes.\n";
                    tbInstructionText.Text += "Total marks for the test : " + objTest.Tests.TestPaper.TotalMarks + ".\n" +
                                "Total number of questions : " + objTest.Tests.TestPaper.Questions.Question.Count.ToString() + ".\n" +
                                "This test " + (Convert.ToBoolean(objTest.Tests.TestPaper.CanBePaused) ? "can be paused" : "cannot be paused") + ".\n" +
                                "You " + (Convert.ToBoolean(objTest.Tests.TestPaper.Calculator) ? "can" : "cannot") + " use calculator for this test.";
                    if (Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming)) tbStrongWarning.Text = "Question level timing is enabled for the test.";
                    // This parses the displayed count again, so a non-numeric ExpiryCount throws
                    // here and makes the parse fail.
                    if (ExpiryDate < DateTime.Now || !(Convert.ToInt32(txtRemainingAttempt.Text) > 0)){
                        btnStartTest.IsEnabled = false;
                        btnResumeTest.IsEnabled = false;
                    }
                    // Both buttons are hidden first so that exactly one becomes visible: Resume
                    // when the record's Status is 1, Start otherwise; visibility is set
                    // independently of the enabled state chosen above.
                    btnStartTest.Visibility = System.Windows.Visibility.Hidden;
                    btnResumeTest.Visibility = System.Windows.Visibility.Hidden;
                    if (tt == null) btnStartTest.Visibility = System.Windows.Visibility.Visible;
                    else
                    {
                        if (tt.Status == 1) btnResumeTest.Visibility = System.Windows.Visibility.Visible;
                        else btnStartTest.Visibility = System.Windows.Visibility.Visible;
                    }
                    
                    // The date turns red only when the expiry day is earlier than today's date.
                    if (ExpiryDate < DateTime.Today)
                    {
                        txtValidTillDay.Foreground = Brushes.Red;
                    }
                    if (!(Convert.ToInt32(txtRemainingAttempt.Text) > 0))
                        txtRemainingAttempt.Foreground = Brushes.Red;
                }
            }
            catch (Exception)
            {
                objTest = null;
                TestPaperParseXml = "ParseFailed";
            }
        }

        /// <summary>
        /// Lets the window be dragged while the left button is held down.
        /// </summary>
        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}

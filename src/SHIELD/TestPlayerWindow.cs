/*
 * Runs one test attempt in a window. The constructor loads the paused attempt into the model and
 * hides the buttons the paper does not allow. Loaded then either shows the current question and
 * starts the one-second timer, or loads the finished attempt for read-only review. Navigation
 * moves model.CurrentQuestion and redraws through ShowQuestion. Each tick either updates the clock
 * or, once the time is up, advances or submits. Submitting goes through ShowSummary's prompt, then
 * Finish shows the results and can switch into review.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestPlayer.xaml (TestPlayer.xaml.cs holds TestPlayerInstructions). Shows one
    /// question at a time; the attempt, its timing and its records live in PELRARA.TestPlayerModel.
    /// </summary>
    public partial class TestPlayer : Window
    {
        PELRARA.TestPlayerModel model;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Timer_Tick can change controls directly. It
        /// starts only in Loaded and restarts after a declined summary.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>Set before Show: shows the last finished attempt read-only, with the right answers.</summary>
        public bool IsReviewOn { get; set; }

        public TestPlayer(string decryptedXmlPath, string filePath)
        {
            InitializeComponent();
            model = new PELRARA.TestPlayerModel(decryptedXmlPath, filePath);
            // A paused attempt (offered by the instructions as Resume) carries on where it stopped.
            model.LoadAttempt(PELRARA.TestPlayerModel.STATUS_PAUSED);
            if (!Convert.ToBoolean(model.Paper.CanBePaused)) btnPause.Visibility = Visibility.Collapsed;
            // With question-level timing the questions go forward only.
            if (model.QuestionLevelTiming) btnPrevious.Visibility = Visibility.Collapsed;
            timer.Tick += Timer_Tick;
            // Stopping the timer on Closed keeps ticks from reaching the model after Pause or
            // Close has shut the window.
            Closed += (a, b) => timer.Stop();
            Loaded += (a, b) =>
            {
                // IsReviewOn is read only here, so it must be set before Show. Review replaces the
                // paused attempt loaded in the constructor.
                if (IsReviewOn)
                {
                    model.LoadAttempt(PELRARA.TestPlayerModel.STATUS_FINISHED);
                    ShowReview();
                }
                else
                {
                    ShowQuestion();
                    timer.Start();
                }
            };
        }

        private void ShowQuestion()
        {
            int index = model.CurrentQuestion;
            TestPaper.Question question = model.Question(index);
            // For example, index 0 of 10 questions worth 2 marks shows "Question 1 of 10 (2
            // marks)".
            tbQuestionNumber.Text = "Question " + (index + 1) + " of " + model.TotalQuestionCount + " (" + question.Marks + " marks)";
            tbQuestion.Text = question.Text;
            spOptions.Children.Clear();
            for (int i = 0; i < question.Options.Count; i++)
            {
                // Tag holds the option number counted from 1, the same numbering as
                // Question.Answer, so the third option stores 3.
                RadioButton rbOption = new RadioButton { Content = new TextBlock { Text = question.Options[i], TextWrapping = TextWrapping.Wrap }, Tag = i + 1, Margin = new Thickness(0, 5, 0, 0) };
                rbOption.IsChecked = model.SelectedOptions[index] == i + 1;
                rbOption.IsEnabled = !IsReviewOn;
                // IsChecked is set before this handler is attached, so restoring a saved choice
                // does not write it back. The handler reads CurrentQuestion at click time, which
                // matches index because the buttons are rebuilt on each call.
                rbOption.Checked += (a, b) => model.SelectedOptions[model.CurrentQuestion] = (int)((RadioButton)a).Tag;
                spOptions.Children.Add(rbOption);
            }
            chkReview.IsChecked = model.MarkedForReview[index];
            btnPrevious.IsEnabled = index > 0;
            btnNext.IsEnabled = index < model.TotalQuestionCount - 1;
            // Answer counts from 1, so Answer 2 shows Options[1].
            tbRightAnswer.Text = IsReviewOn ? "Right answer : " + question.Options[question.Answer - 1] : "";
            ShowTime();
        }

        private void ShowTime()
        {
            // For example, 125 seconds shows "2:05".
            tbTimer.Text = IsReviewOn ? "" : (model.RemainingSeconds / 60) + ":" + (model.RemainingSeconds % 60).ToString("00");
        }

        private void ShowReview()
        {
            // Setting the flag here also covers review reached from Finish, where it was false.
            // ShowQuestion then disables the options and blanks the timer. Previous is shown again
            // even if question-level timing hid it.
            IsReviewOn = true;
            chkReview.IsEnabled = false;
            btnPause.Visibility = Visibility.Collapsed;
            btnSubmit.Visibility = Visibility.Collapsed;
            btnPrevious.Visibility = Visibility.Visible;
            btnClose.Visibility = Visibility.Visible;
            model.GoTo(0);
            ShowQuestion();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (model.Tick())
            {
                // With question-level timing one question's time is up: on to the next; the last one submits.
                if (model.QuestionLevelTiming && model.CurrentQuestion < model.TotalQuestionCount - 1)
                {
                    model.GoTo(model.CurrentQuestion + 1);
                    ShowQuestion();
                    return;
                }
                // Stopping before the modal summary matters because ShowDialog's message loop
                // would otherwise keep firing Tick.
                timer.Stop();
                ShowSummary(true);
                return;
            }
            ShowTime();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // ShowQuestion disables Previous on the first question and Next on the last, which
            // keeps these GoTo calls within 0 to TotalQuestionCount - 1.
            model.GoTo(model.CurrentQuestion - 1);
            ShowQuestion();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            model.GoTo(model.CurrentQuestion + 1);
            ShowQuestion();
        }

        private void chkReview_Click(object sender, RoutedEventArgs e)
        {
            model.MarkedForReview[model.CurrentQuestion] = chkReview.IsChecked == true;
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first means no tick changes the model after Pause has recorded the attempt.
            timer.Stop();
            model.Pause();
            Close();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            ShowSummary(false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The summary asks Yes/No before submitting; when the time is up it only tells, with OK, and
        /// the test is submitted however it is closed.
        /// </summary>
        private void ShowSummary(bool timeUp)
        {
            // The text goes through model.Title because the box is given the model, not a message.
            model.Title = timeUp ? "Time is up. The test is submitted." : "Do you want to submit the test?";
            TestPlayerMessageBox summary = new TestPlayerMessageBox(model) { Owner = this };
            summary.btnYes.Visibility = timeUp ? Visibility.Collapsed : Visibility.Visible;
            summary.btnNo.Visibility = timeUp ? Visibility.Collapsed : Visibility.Visible;
            summary.btnOk.Visibility = timeUp ? Visibility.Visible : Visibility.Collapsed;
            // Starting from timeUp means that when time is up, any way of closing still submits.
            // Otherwise only Yes submits, and No or closing the window resumes the timer.
            bool submit = timeUp;
            summary.btnYes.Click += (a, b) => { submit = true; summary.Close(); };
            summary.btnNo.Click += (a, b) => summary.Close();
            summary.btnOk.Click += (a, b) => summary.Close();
            summary.ShowDialog();
            if (submit) Finish();
            else timer.Start();
        }

        private void Finish()
        {
            model.Finish();
            TestResults results = new TestResults(model.TotalQuestionCount, model.CorrectCount, model.TotalMarks, model.Score) { Owner = this };
            // Only Review sets this, so closing the results any other way also closes the player.
            bool review = false;
            results.btnExit.Click += (a, b) => results.Close();
            results.btnReview.Click += (a, b) => { review = true; results.Close(); };
            results.ShowDialog();
            // Review uses the model as Finish left it, without the LoadAttempt call that Loaded
            // makes.
            if (review) ShowReview();
            else Close();
        }
    }
}

/*
 * Shows a pass or fail title, the counts of right and wrong answers, and the score as a percentage
 * and as a fraction of total marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestResults.xaml
    /// </summary>
    public partial class TestResults : Window
    {
        public TestResults(int totalQuestionCount, int questionsCorrect, float totalMarks, float score)
        {
            InitializeComponent();
            try
            {
                // For example, 12 out of 30 gives 40, which passes. A totalMarks of zero gives
                // Infinity or NaN instead of throwing, and NaN counts as a fail.
                float percentage = (score / totalMarks) * 100;
                if (percentage >= 40)
                {
                    txtTitle.Text = "YOU PASSED !";
                    txtTitle.Foreground = Brushes.Green;
                }
                else
                {
                    txtTitle.Text = "YOU FAILED !";
                    txtTitle.Foreground = Brushes.Red;
                }
                tbQuestionsCorrect.Text = questionsCorrect.ToString();
                tbQuestionsWrong.Text = (totalQuestionCount - questionsCorrect).ToString();
                // The "#.##" format prints zero as an empty string, so zero uses ToString instead;
                // 66.666 prints as "66.67".
                if (percentage == 0)
                    tbPercentage.Text = percentage.ToString();
                else
                    tbPercentage.Text = String.Format("{0:#.##}", percentage);
                tbTotalpercentage.Text = "(" + score.ToString() + "/" + totalMarks.ToString() + ")";
            }
            catch (Exception exe)
            {
                PELRARA.Utils.LogFile(exe.Message, exe.ToString(), "");
            }
        }
        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}

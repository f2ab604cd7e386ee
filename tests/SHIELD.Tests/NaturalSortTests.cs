/*
 * Sorts file names with a natural comparer, where digit runs compare as numbers, in both
 * directions.
 */
using System.Collections.Generic;
using SHIELD.Helpers;
using Xunit;

namespace SHIELD.Tests
{
    public class NaturalSortTests
    {
        [Fact]
        public void FileNamesSortWithTheirNumbersComparedAsNumbers()
        {
            var names = new List<string> { "Lecture 10.mp4", "Lecture 2.mp4", "Intro.pdf", "Lecture 1.mp4", "Lecture" };

            names.Sort(new NaturalSortComparer<string>());
            // A name that is the start of another comes first.
            Assert.Equal(new[] { "Intro.pdf", "Lecture", "Lecture 1.mp4", "Lecture 2.mp4", "Lecture 10.mp4" }, names);

            // Passing false reverses the whole order, so "Lecture 1.mp4" now comes before its
            // prefix "Lecture".
            names.Sort(new NaturalSortComparer<string>(false));
            Assert.Equal(new[] { "Lecture 10.mp4", "Lecture 2.mp4", "Lecture 1.mp4", "Lecture", "Intro.pdf" }, names);
        }
    }
}

/*
 * Stores an int and a string from its constructor and copies them into a new TestKlasse each time
 * getTestKlasse is called.
 */
using Zeiterfassung.WebClient.MVC4.Models;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    public class checkTestData
    {
        private int testInt { get; set; }
        private string testString { get; set; }

        public checkTestData(int test_int, string test_string)
        {
            testInt = test_int;
            testString = test_string;
        }

        public TestKlasse getTestKlasse()
        {
              return new TestKlasse() { testInt = testInt, testString = testString };
        }

    }
}

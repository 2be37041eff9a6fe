/*
 * Supplies static methods that each return one fixed int literal: MinusOne returns -1, and ValueN
 * returns N for every N from 0 through 39.
 */
namespace Geometry
{
    public static class IntConstants
    {
        /// <summary>
        /// The only negative value here; every method is static and stateless, so calls need no
        /// instance and always give the same result.
        /// </summary>
        public static int MinusOne()
            => -1;

        /// <summary>
        /// Numbering is direct with no offset: Value0 returns 0, Value7 returns 7, and so on
        /// without gaps.
        /// </summary>
        public static int Value0()
            => 0;

        public static int Value1()
            => 1;

        public static int Value2()
            => 2;

        public static int Value3()
            => 3;

        public static int Value4()
            => 4;

        public static int Value5()
            => 5;

        public static int Value6()
            => 6;

        public static int Value7()
            => 7;

        public static int Value8()
            => 8;

        public static int Value9()
            => 9;

        public static int Value10()
            => 10;

        public static int Value11()
            => 11;

        public static int Value12()
            => 12;

        public static int Value13()
            => 13;

        public static int Value14()
            => 14;

        public static int Value15()
            => 15;

        public static int Value16()
            => 16;

        public static int Value17()
            => 17;

        public static int Value18()
            => 18;

        public static int Value19()
            => 19;

        public static int Value20()
            => 20;

        public static int Value21()
            => 21;

        public static int Value22()
            => 22;

        public static int Value23()
            => 23;

        public static int Value24()
            => 24;

        public static int Value25()
            => 25;

        public static int Value26()
            => 26;

        public static int Value27()
            => 27;

        public static int Value28()
            => 28;

        public static int Value29()
            => 29;

        public static int Value30()
            => 30;

        public static int Value31()
            => 31;

        public static int Value32()
            => 32;

        public static int Value33()
            => 33;

        public static int Value34()
            => 34;

        public static int Value35()
            => 35;

        public static int Value36()
            => 36;

        public static int Value37()
            => 37;

        public static int Value38()
            => 38;

        /// <summary>
        /// Highest value available here; no method returns 40 or more.
        /// </summary>
        public static int Value39()
            => 39;
    }
}

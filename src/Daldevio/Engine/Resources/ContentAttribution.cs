/*
 * Plain data holders for content credits and metadata, and for named instruments that each list
 * clip file names. ContentAttributions groups arrays of both, with no logic linking them.
 */
using System;


namespace Daldevio.Engine.Resources
{
    public sealed class ContentAttribution
    {
        public string Title;
        public string Subtitle;
        public string Description;
        public string Copyright;
        public string Designer;
        public string Illustrator;
        public string Modeler;
        public string Animator;
        public string[] SpecialThanks;
        public string TimeStamp;
        public string Website;
        /// <summary>
        /// As a signed byte, a rating holds only values from -128 to 127.
        /// </summary>
        public sbyte AgeRating;
        public DateTime Date;

        public ContentAttribution() { }
    }

    public sealed class ContentInstrument
    {
        public string Name;
        public string[] ClipsFileName;

        public ContentInstrument() { }
    }

    public sealed class ContentAttributions
    {
        public ContentAttribution[] Attributions;
        public ContentInstrument[] Instruments;

        public ContentAttributions() { }
    }
}

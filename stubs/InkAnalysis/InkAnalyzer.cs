// Stand-in for Ink Analysis' InkAnalyzer: it has no handwriting recogniser, so Analyze succeeds
// when it was given strokes and finds no alternates.
using System;
using System.Collections.Generic;

namespace System.Windows.Ink
{
    public enum StrokeType
    {
        Unspecified,
        Writing,
        Drawing
    }

    public class AnalysisStatus
    {
        public AnalysisStatus(bool successful)
        {
            Successful = successful;
        }

        public bool Successful { get; private set; }
    }

    public class AnalysisAlternate
    {
        public string RecognizedString { get; set; }
    }

    public class AnalysisAlternateCollection : List<AnalysisAlternate>
    {
    }

    public class InkAnalyzer : IDisposable
    {
        private readonly StrokeCollection strokes = new StrokeCollection();

        public void AddStrokes(StrokeCollection strokesToAdd, int languageId)
        {
            strokes.Add(strokesToAdd);
        }

        /// <summary>
        /// This stub drops the language and stroke-type hints, since both setters do nothing, while
        /// the real InkAnalyzer keeps them for its analysis.
        /// </summary>
        public void SetStrokesLanguageId(StrokeCollection strokesToSet, int languageId)
        {
        }

        public void SetStrokesType(StrokeCollection strokesToSet, StrokeType strokeType)
        {
        }

        public AnalysisStatus Analyze()
        {
            return new AnalysisStatus(strokes.Count > 0);
        }

        public AnalysisAlternateCollection GetAlternates()
        {
            return new AnalysisAlternateCollection();
        }

        public void Dispose()
        {
            strokes.Clear();
        }
    }
}

/*
 * Defines a drawable shape item whose kind, line width, line colour and optional fill are written
 * to and read from JSON alongside the base item's data. Each setter stores a value only when it
 * differs, then raises a layout change. The two line kinds may shrink to a minimum size of 0.1.
 */
using System;
using System.Drawing;
using Zentevik.Core;
using Zentevik.Controls;

namespace Zentevik.Report
{
    /*
     * Form-Element - die einfachen Grafiken der Berichtsgestaltung (Linien, Rechteck u.a.). \n
     * Linien sind hier Elemente mit einer Richtung (fallend oder steigend).
     */
    public class ReportShape : ReportItem
    {
        /// <summary>
        /// A new shape is a rectangle with a black 0.25 line and no fill.
        /// </summary>
        private ReportShapeKind FKind = ReportShapeKind.shRect;
        private double FLineWidth = 0.25;
        private Color FLineColor = Color.Black;
        private Color FFill = Color.Empty;        // Empty = nicht gefüllt

        public ReportShape(ReportElement AParent) : base(AParent) { }
        public override string BaseName()
        {
            return "Shape";
        }
        public override string TypeName()
        {
            // The name is looked up by the kind's ordinal, so SHAPE_KIND_NAME must follow the enum
            // order, as SHAPE_KIND_KEY must for saving.
            return ReportElementsConst.SHAPE_KIND_NAME[(int)FKind];
        }

        // Linien lassen sich auf die reine Länge schrumpfen
        protected override double MinSize()
        {
            return IsLine ? 0.1 : base.MinSize();
        }

        public override void SaveToJson(Json AJson)
        {
            base.SaveToJson(AJson);
            AJson["kind"].AsString = ReportElementsConst.SHAPE_KIND_KEY[(int)FKind];
            AJson["lineWidth"].AsNumber = FLineWidth;
            AJson["lineColor"].AsString = ReportJson.ColorToJson(FLineColor);
            // An unfilled shape is stored by leaving out "fill", and LoadFromJson maps the missing
            // key back to Color.Empty.
            if (FFill != Color.Empty) AJson["fill"].AsString = ReportJson.ColorToJson(FFill); // Empty = nicht füllen - fehlt die Eigenschaft
        }
        public override void LoadFromJson(Json AJson)
        {
            // Kind is read before the base data, so MinSize or TypeName calls made during
            // base.LoadFromJson already answer for the stored kind.
            FKind = (ReportShapeKind)ReportJson.JsonIndex(AJson, "kind", ReportElementsConst.SHAPE_KIND_KEY, (int)FKind);
            base.LoadFromJson(AJson);
            // Loading only raises negative widths to 0; unlike the setter, it applies no upper
            // limit of 20.
            FLineWidth = Math.Max(0.0, ReportJson.JsonNumber(AJson, "lineWidth", FLineWidth));
            FLineColor = ReportJson.JsonToColor(ReportJson.JsonText(AJson, "lineColor", ReportJson.ColorToJson(FLineColor)));
            string Fill = ReportJson.JsonText(AJson, "fill", "");
            FFill = Fill == "" ? Color.Empty : ReportJson.JsonToColor(Fill);    // fehlt bei nicht gefüllten Formen
        }

        // Als Linien gelten die beiden Richtungslinien (fallend und steigend)
        public bool IsLine { get { return FKind == ReportShapeKind.shLine || FKind == ReportShapeKind.shRise; } }
        public ReportShapeKind Kind
        {
            get { return FKind; }
            // Fit runs after FKind is set, so it already sees the new IsLine and MinSize.
            set { if (value != FKind) { FKind = value; Fit(); Change(ReportChange.rcLayout); } }
        }
        public double LineWidth
        {
            get { return FLineWidth; }
            // Clamping comes before the comparison: setting 25 while the width is 20 stores 20 and
            // raises no change.
            set { value = ReportUtils.EnsureRange(value, 0,20); if (value != FLineWidth) { FLineWidth = value; Change(ReportChange.rcLayout); } }
        }
        public Color LineColor
        {
            get { return FLineColor; }
            set { if (value != FLineColor) { FLineColor = value; Change(ReportChange.rcLayout); } }
        }
        public Color Fill
        {
            get { return FFill; }
            set { if (value != FFill) { FFill = value; Change(ReportChange.rcLayout); } }
        }
    }
} // namespace

/*
 * Turns delimited text into a chart specification and draws that specification as a PNG byte array
 * with SkiaSharp. ChartData.Parse replaces a ChartSpec's categories and series from text rows, so
 * it must run before ChartRenderer.Render reads them. Render clamps the size and doubles it for
 * the bitmap, then Draw places the title and legend and hands the remaining area to the
 * column/line, bar or pie painter. The column, line and bar painters share Axis for rounded
 * bounds, and every painter takes colours from Palette by series position (by category for pie),
 * so legend swatches match the marks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SkiaSharp;

namespace WelnoTix.MailClient.IxneVio.Imaging;

/// <summary>
/// One data series in a chart — a named series of numeric values, one per category.
/// </summary>
public sealed class ChartSeries
{
	/// <summary>
	/// An empty name keeps the series out of the legend for all kinds but pie; Parse leaves it
	/// empty when there is a single unnamed value column.
	/// </summary>
	public string Name { get; set; } = string.Empty;
	/// <summary>
	/// Values[r] belongs to Categories[r] of the owning spec; Parse sizes the array to the number
	/// of data rows and leaves missing or non-numeric cells at zero.
	/// </summary>
	public double[] Values { get; set; } = Array.Empty<double>();
}

/// <summary>
/// The full specification of one native diagram: kind, labels, data and the small set of visual
/// options. Filled by <see cref="ChartData"/> and then rendered to an image by <see cref="ChartRenderer"/>.
/// </summary>
public sealed class ChartSpec
{
	public ChartKind Kind { get; set; }
	public string Title { get; set; } = string.Empty;
	public List<string> Categories { get; set; } = new();
	public List<ChartSeries> Series { get; set; } = new();
	public bool ShowLegend { get; set; } = true;
	/// <summary>
	/// Prints each value beside its column, bar or point, and on a pie replaces the percentage
	/// labels with the raw first-series values.
	/// </summary>
	public bool ShowValues { get; set; }
	/// <summary>
	/// Logical pixels: Render raises them to at least 160 by 120 and doubles them, so the defaults
	/// give a 1280 by 720 PNG.
	/// </summary>
	public int Width { get; set; } = 640;
	public int Height { get; set; } = 360;
}

/// <summary>
/// Parsing of tabular chart data: one row per category, cells separated by tab, semicolon or comma.
/// <code>
/// label|seriesName1|seriesName2...
/// category|v1|v2...
/// category|v1|v2...
/// </code>
/// The leading label row is optional.
/// </summary>
public static class ChartData
{
	/// <summary>
	/// Example: "Month;Sales;Cost\nJan;3;5\nFeb;4" uses ';', takes the first row as names, and
	/// yields categories Jan and Feb, series Sales [3,4] and Cost [5,0].
	/// </summary>
	public static void Parse(string? text, ChartSpec spec, string defaultSeriesName = "Series")
	{
		// Stripping \r handles CRLF text, and whitespace-only lines are dropped so they never
		// become empty categories.
		var lines = (text ?? string.Empty).Replace("\r", string.Empty)
			.Split('\n', StringSplitOptions.RemoveEmptyEntries)
			.Where(l => l.Trim().Length > 0).ToList();
		spec.Categories = new List<string>();
		spec.Series = new List<ChartSeries>();
		if (lines.Count == 0) return;
		// One separator serves the whole text, chosen by priority: any tab wins, then any
		// semicolon, otherwise comma.
		var sep = lines.Any(l => l.Contains('\t')) ? '\t' : lines.Any(l => l.Contains(';')) ? ';' : ',';
		var rows = lines.Select(l => l.Split(sep).Select(c => c.Trim()).ToArray()).ToList();
		// A leading label row (no numeric second cell) carries the series names.
		string[]? names = null;
		// A first row counts as labels only if its second cell is not a number; a one-cell first
		// row is always treated as data.
		if (rows[0].Length > 1 && !TryNumber(rows[0][1], out _)) { names = rows[0]; rows.RemoveAt(0); }
		// Series count comes from the widest row minus its category cell, with at least one
		// series, so a text of bare labels still gets one all-zero series.
		int valueCount = Math.Max(1, rows.Count == 0 ? 0 : rows.Max(r => r.Length) - 1);
		for (int s = 0; s < valueCount; s++)
			spec.Series.Add(new ChartSeries
			{
				Name = names != null && names.Length > s + 1 && names[s + 1].Length > 0
					? names[s + 1] : (valueCount == 1 ? string.Empty : $"{defaultSeriesName} {s + 1}"),
				Values = new double[rows.Count],
			});
		for (int r = 0; r < rows.Count; r++)
		{
			spec.Categories.Add(rows[r][0]);
			for (int s = 0; s < valueCount; s++)
				if (rows[r].Length > s + 1 && TryNumber(rows[r][s + 1], out double v))
					spec.Series[s].Values[r] = v;
		}
	}

	/// <summary>
	/// Tries the current culture first so local decimal commas work with tab or semicolon
	/// separators, then falls back to invariant dot decimals.
	/// </summary>
	private static bool TryNumber(string text, out double value) =>
		double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
		|| double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}

/// <summary>
/// Draws a <see cref="ChartSpec"/> to PNG with SkiaSharp. Rendering at a fixed logical size
/// (2× scale for crispness) keeps the embedded attachment and the on-screen preview identical,
/// which is the whole point of "stored as image, still editable by its recipe".
/// </summary>
public static class ChartRenderer
{
	/// <summary>Series colours (the classic diagram palette) cycled over the data series.</summary>
	public static readonly SKColor[] Palette =
	{
		SKColor.Parse("#4472C4"), SKColor.Parse("#ED7D31"), SKColor.Parse("#A5A5A5"), SKColor.Parse("#FFC000"),
		SKColor.Parse("#5B9BD5"), SKColor.Parse("#70AD47"), SKColor.Parse("#264478"), SKColor.Parse("#9E480E"),
	};
	private static readonly SKColor Ink = SKColor.Parse("#404040");
	private static readonly SKColor Grid = SKColor.Parse("#D9D9D9");
	private const int Scale = 2;

	/// <summary>
	/// Returns encoded PNG bytes; Draw receives the clamped logical size while the canvas scale
	/// maps it onto the doubled bitmap.
	/// </summary>
	public static byte[] Render(ChartSpec spec)
	{
		int w = Math.Max(160, spec.Width) * Scale, h = Math.Max(120, spec.Height) * Scale;
		using var bitmap = new SKBitmap(w, h, false);
		using (var canvas = new SKCanvas(bitmap))
		{
			canvas.Clear(SKColors.White);
			// After this scale every coordinate in Draw and its helpers is in logical units.
			canvas.Scale(Scale);
			Draw(canvas, spec, Math.Max(160, spec.Width), Math.Max(120, spec.Height));
		}
		using var image = SKImage.FromBitmap(bitmap);
		using var data = image.Encode(SKEncodedImageFormat.Png, 100);
		return data.ToArray();
	}

	/// <summary>
	/// Falls back to the default typeface when the named family cannot be resolved; callers own and
	/// dispose the returned font.
	/// </summary>
	private static SKFont Font(float size, bool bold = false) =>
		new(SKTypeface.FromFamilyName("Segoe UI", bold ? SKFontStyle.Bold : SKFontStyle.Normal) ?? SKTypeface.Default, size);
	private static SKPaint Paint(SKColor color, bool stroke = false, float width = 1f) =>
		new() { Color = color, IsAntialias = true, Style = stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill, StrokeWidth = width };

	private static void Text(SKCanvas canvas, string text, float x, float y, SKTextAlign align, float size, SKColor color, bool bold = false)
	{
		using var font = Font(size, bold);
		using var paint = Paint(color);
		canvas.DrawText(text, x, y, align, font, paint);
	}

	private static float TextWidth(string text, float size)
	{
		using var font = Font(size);
		return font.MeasureText(text);
	}

	/// <summary>
	/// Group separators and at most two decimals in the current culture, e.g. 1234.567 becomes
	/// 1,234.57 in an English culture.
	/// </summary>
	private static string Number(double value) => value.ToString("#,0.##", CultureInfo.CurrentCulture);

	private static void Draw(SKCanvas canvas, ChartSpec spec, float width, float height)
	{
		float top = 12;
		// Without a title the plot starts 12 units from the top; with one, the title baseline sits
		// at 28 and content starts at 44.
		if (spec.Title.Length > 0) { Text(canvas, spec.Title, width / 2f, 28, SKTextAlign.Center, 18, Ink, true); top = 44; }
		// Pie legends list categories, coloured like the slices; other kinds list only named
		// series, coloured by their index in the full series list so they match the bars even when
		// unnamed series are skipped.
		var entries = spec.Kind == ChartKind.Pie
			? spec.Categories.Select((c, i) => (Name: c, Color: Palette[i % Palette.Length])).ToList()
			: spec.Series.Where(s => s.Name.Length > 0).Select(s => (Name: s.Name, Color: Palette[spec.Series.IndexOf(s) % Palette.Length])).ToList();
		float bottom = height - 10;
		float legendHeight = 0;
		// The legend is drawn first at the bottom and the plot area shrinks by its height plus a
		// 6-unit gap.
		if (spec.ShowLegend && entries.Count > 0) { legendHeight = DrawLegend(canvas, entries, width, bottom); bottom -= legendHeight + 6; }
		var area = new SKRect(12, top, width - 12, bottom);
		// With no series or no categories only a centred dash is drawn, which also keeps the
		// painters from dividing by a zero count.
		if (spec.Series.Count == 0 || spec.Categories.Count == 0)
		{
			Text(canvas, "–", width / 2, height / 2, SKTextAlign.Center, 24, Grid);
			return;
		}
		switch (spec.Kind)
		{
			case ChartKind.Bar: DrawBars(canvas, spec, area); break;
			case ChartKind.Pie: DrawPie(canvas, spec, area); break;
			default: DrawColumnsOrLines(canvas, spec, area); break;
		}
	}

	/// <summary>Wraps the legend into rows; returns the block height it drew.</summary>
	private static float DrawLegend(SKCanvas canvas, List<(string Name, SKColor Color)> entries, float width, float bottom)
	{
		// Wrap onto rows; each row is centred by its own width (figure-caption style).
		var rows = new List<List<(string Name, SKColor Color, float Width)>> { new() };
		float rowWidth = 0;
		foreach (var (name, color) in entries)
		{
			float w = 18 + TextWidth(name, 12) + 16;
			// Each entry is swatch 18 plus text plus a 16 gap; a new row starts when the next
			// entry would exceed the width less 24, but a row always takes at least one entry.
			if (rowWidth + w > width - 24 && rows[rows.Count - 1].Count > 0) { rows.Add(new()); rowWidth = 0; }
			rows[rows.Count - 1].Add((name, color, w));
			rowWidth += w;
		}
		const float rowHeight = 18;
		float yStart = bottom - rows.Count * rowHeight;
		for (int r = 0; r < rows.Count; r++)
		{
			// The last entry's trailing 16-unit gap is excluded so the row centres on its visible
			// content.
			float total = rows[r].Sum(e => e.Width) - 16;
			float x = (width - total) / 2f;
			float y = yStart + r * rowHeight + 12;
			foreach (var (name, color, w) in rows[r])
			{
				using var paint = Paint(color);
				canvas.DrawRect(x, y - 9, 11, 11, paint);
				Text(canvas, name, x + 16, y, SKTextAlign.Left, 12, Ink);
				x += w;
			}
		}
		return rows.Count * rowHeight;
	}

	/// <summary>"Nice" axis bounds and tick step for a value range.</summary>
	private static (double Min, double Max, double Step) Axis(double min, double max)
	{
		// Zero is always inside the range and a flat range is widened by one. Example: 3..47 gives
		// raw 9.4, magnitude 1; steps 1, 2, 2.5 and 5 are below 9.4, so step 10 and bounds 0..50.
		min = Math.Min(0, min); max = Math.Max(0, max);
		if (max - min < 1e-9) max = min + 1;
		double raw = (max - min) / 5;
		double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
		double step = magnitude;
		foreach (double n in new[] { 1.0, 2.0, 2.5, 5.0, 10.0 })
		{
			step = n * magnitude;
			if (step >= raw) break;
		}
		return (Math.Floor(min / step) * step, Math.Ceiling(max / step) * step, step);
	}

	private static void DrawColumnsOrLines(SKCanvas canvas, ChartSpec spec, SKRect area)
	{
		var all = spec.Series.SelectMany(s => s.Values).ToList();
		var (min, max, step) = Axis(all.Min(), all.Max());
		// The left margin fits the widest tick label among the round((max-min)/step)+1 ticks plus
		// 8 units.
		float left = area.Left + (Enumerable.Range(0, (int)Math.Round((max - min) / step) + 1).Max(i =>
			TextWidth(Number(min + i * step), 11)) + 8);
		var plot = new SKRect(left, area.Top + 6, area.Right - 6, area.Bottom - 22);
		// Maps min to the plot bottom and max to the top.
		float Y(double v) => plot.Bottom - (float)((v - min) / (max - min)) * plot.Height;
		using var gridPaint = Paint(Grid, true);
		// The half-step slack keeps the last tick despite rounding drift from repeated addition.
		for (double v = min; v <= max + step / 2; v += step)
		{
			canvas.DrawLine(plot.Left, Y(v), plot.Right, Y(v), gridPaint);
			Text(canvas, Number(v), plot.Left - 6, Y(v) + 4, SKTextAlign.Right, 11, Ink);
		}
		int rows = spec.Categories.Count;
		float groupWidth = plot.Width / rows;
		for (int i = 0; i < rows; i++)
			Text(canvas, Clip(spec.Categories[i], groupWidth, 11), plot.Left + groupWidth * (i + 0.5f), plot.Bottom + 16, SKTextAlign.Center, 11, Ink);
		using var axis = Paint(Ink, true);
		canvas.DrawLine(plot.Left, Y(0), plot.Right, Y(0), axis);

		if (spec.Kind == ChartKind.Line)
		{
			// Each series is a polyline through the category centres; dots and value labels are
			// drawn after the line so they sit on top of it.
			for (int s = 0; s < spec.Series.Count; s++)
			{
				var color = Palette[s % Palette.Length];
				using var line = Paint(color, true, 2.5f);
				using var path = new SKPath();
				for (int r = 0; r < rows && r < spec.Series[s].Values.Length; r++)
				{
					var pt = new SKPoint(plot.Left + groupWidth * (r + 0.5f), Y(spec.Series[s].Values[r]));
					if (r == 0) path.MoveTo(pt); else path.LineTo(pt);
				}
				canvas.DrawPath(path, line);
				using var dot = Paint(color);
				for (int r = 0; r < rows && r < spec.Series[s].Values.Length; r++)
				{
					var pt = new SKPoint(plot.Left + groupWidth * (r + 0.5f), Y(spec.Series[s].Values[r]));
					canvas.DrawCircle(pt, 4, dot);
					if (spec.ShowValues) Text(canvas, Number(spec.Series[s].Values[r]), pt.X, pt.Y - 8, SKTextAlign.Center, 11, Ink);
				}
			}
			return;
		}
		// Each category slot gives 70% to its cluster, split evenly across series. Example: slot
		// 150 with 3 series gives a 105 cluster, 35-wide bars and 22.5 margins.
		float clusterWidth = groupWidth * 0.7f;
		float barWidth = clusterWidth / spec.Series.Count;
		for (int r = 0; r < rows; r++)
			for (int s = 0; s < spec.Series.Count; s++)
			{
				double v = r < spec.Series[s].Values.Length ? spec.Series[s].Values[r] : 0;
				float x = plot.Left + groupWidth * r + (groupWidth - clusterWidth) / 2f + barWidth * s;
				using var paint = Paint(Palette[s % Palette.Length]);
				// Bars span from zero to the value, so negative values hang below the zero line;
				// the minimum height of 1 leaves a hairline for zero.
				float y0 = Y(Math.Max(v, 0)), y1 = Y(Math.Min(v, 0));
				canvas.DrawRect(x + 1, y0, barWidth - 2, Math.Max(1, y1 - y0), paint);
				if (spec.ShowValues)
					Text(canvas, Number(v), x + barWidth / 2f, v >= 0 ? y0 - 4 : y1 + 12, SKTextAlign.Center, 11, Ink);
			}
	}

	private static void DrawBars(SKCanvas canvas, ChartSpec spec, SKRect area)
	{
		var all = spec.Series.SelectMany(s => s.Values).ToList();
		var (min, max, step) = Axis(all.Min(), all.Max());
		int rows = spec.Categories.Count;
		// Category labels take their widest text plus 8, capped at a third of the area, and longer
		// labels are clipped.
		float labelWidth = Math.Min(area.Width / 3, spec.Categories.Max(c => TextWidth(c, 11)) + 8);
		var plot = new SKRect(area.Left + labelWidth, area.Top + 6, area.Right - 12, area.Bottom - 22);
		// Maps min to the left edge of the plot and max to the right.
		float X(double v) => plot.Left + (float)((v - min) / (max - min)) * plot.Width;
		using var gridPaint = Paint(Grid, true);
		for (double v = min; v <= max + step / 2; v += step)
		{
			canvas.DrawLine(X(v), plot.Top, X(v), plot.Bottom, gridPaint);
			Text(canvas, Number(v), X(v), plot.Bottom + 16, SKTextAlign.Center, 11, Ink);
		}
		float groupHeight = plot.Height / rows;
		float clusterHeight = groupHeight * 0.7f;
		float barHeight = clusterHeight / spec.Series.Count;
		for (int r = 0; r < rows; r++)
		{
			Text(canvas, Clip(spec.Categories[r], labelWidth, 11), plot.Left - 6, plot.Top + groupHeight * (r + 0.5f) + 4, SKTextAlign.Right, 11, Ink);
			for (int s = 0; s < spec.Series.Count; s++)
			{
				double v = r < spec.Series[s].Values.Length ? spec.Series[s].Values[r] : 0;
				float y = plot.Top + groupHeight * r + (groupHeight - clusterHeight) / 2f + barHeight * s;
				using var paint = Paint(Palette[s % Palette.Length]);
				// For a negative value x1 is the zero line, so its label starts just right of the
				// axis instead of past the bar end.
				float x0 = X(Math.Min(v, 0)), x1 = X(Math.Max(v, 0));
				canvas.DrawRect(x0, y + 1, Math.Max(1, x1 - x0), barHeight - 2, paint);
				if (spec.ShowValues)
					Text(canvas, Number(v), x1 + 4, y + barHeight / 2f + 4, SKTextAlign.Left, 11, Ink);
			}
		}
		// The zero axis is drawn after the bars so it stays visible across them.
		using var axis = Paint(Ink, true);
		canvas.DrawLine(X(0), plot.Top, X(0), plot.Bottom, axis);
	}

	private static void DrawPie(SKCanvas canvas, ChartSpec spec, SKRect area)
	{
		// Only the first series is used, with negatives counted as zero; if nothing positive
		// remains, no slices are drawn.
		var values = spec.Series[0].Values.Select(v => Math.Max(0.0, v)).ToArray();
		double total = values.Sum();
		if (total <= 0) return;
		float diameter = Math.Min(area.Width, area.Height) - 8;
		var box = new SKRect(area.MidX - diameter / 2, area.MidY - diameter / 2, area.MidX + diameter / 2, area.MidY + diameter / 2);
		// Starts at 12 o'clock and runs clockwise. Example: values 1, 1, 2 give sweeps of 90, 90
		// and 180 degrees.
		float start = -90;
		for (int i = 0; i < values.Length; i++)
		{
			float sweep = (float)(values[i] / total * 360);
			using var paint = Paint(Palette[i % Palette.Length]);
			canvas.DrawArc(box, start, sweep, true, paint);
			// A white outline over each slice separates neighbouring slices.
			using var stroke = Paint(SKColors.White, true, 2f);
			canvas.DrawArc(box, start, sweep, true, stroke);
			// Only slices wider than 12 degrees get a label, placed at 32% of the diameter from
			// the centre.
			if (sweep > 12)
			{
				double mid = (start + sweep / 2) * Math.PI / 180;
				float radius = diameter * 0.32f;
				// Values mode shows the original first-series value, even if it was negative and
				// drawn as zero; otherwise the share is a whole percentage.
				string label = spec.ShowValues ? Number(spec.Series[0].Values[i]) : $"{values[i] / total:P0}";
				Text(canvas, label, box.MidX + (float)(Math.Cos(mid) * radius), box.MidY + (float)(Math.Sin(mid) * radius) + 4,
					SKTextAlign.Center, 12, SKColors.White, true);
			}
			start += sweep;
		}
	}

	private static string Clip(string text, float width, float size)
	{
		// Removes one character at a time until the text plus an ellipsis fits, always keeping at
		// least one character.
		if (TextWidth(text, size) <= width) return text;
		while (text.Length > 1 && TextWidth(text + "…", size) > width) text = text[..^1];
		return text + "…";
	}
}

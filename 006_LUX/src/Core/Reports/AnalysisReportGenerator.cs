/*
 * Builds a daylight analysis PDF with QuestPDF from a batch result. The output has an overview
 * page with project metadata, summary stat cards and a combined heatmap, then one page per room
 * that succeeded and has a DaylightResult, then a closing page with material parameters and logged
 * warnings and errors. Generate switches the thread culture to invariant around GenerateInternal.
 * GenerateInternal filters the rooms, gets aggregate figures from ReportStatsBuilder and images
 * from HeatmapImageRenderer, and lays out every page in one composition pass. The compose methods
 * append in order to one shared ColumnDescriptor, and the small helpers at the end (stat cards,
 * tables, legend, badge) are reused across sections.
 */
using LUX.Models;
using LUX.Utils;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace LUX.Core.Reports;

/// <summary>
/// Stateless; all styling comes from the static colours and constants below, so changing one
/// restyles every section that uses it.
/// </summary>
public static class AnalysisReportGenerator
{
    /// <summary>
    /// Palette shared by all sections; CompliantColor and NonCompliantColor also colour the room
    /// badge, and NonCompliantColor colours non-warning rows in the log table.
    /// </summary>
    private static readonly Color BrandPurpleDark = Color.FromHex("#180057");
    private static readonly Color BrandPurpleMid = Color.FromHex("#4E378A");
    private static readonly Color BrandPurpleLight = Color.FromHex("#AE9FBC");
    private static readonly Color BrandGreen = Color.FromHex("#00D67A");
    private static readonly Color CompliantColor = Color.FromHex("#00C050");
    private static readonly Color NonCompliantColor = Color.FromHex("#E03C3C");
    private static readonly Color MutedColor = Color.FromHex("#6B6B6B");

    /// <summary>
    /// Fonts are requested by family name; the size constants are in points and are also reused as
    /// spacing values further down.
    /// </summary>
    private const string HeadingFont = "Bahnschrift";
    private const string BodyFont = "Segoe UI";
    private const float FontBody = 10.5f;
    private const float FontMutedSmall = 9f;
    private const float FontLegend = 8f;
    private const float FontStatValue = 16f;
    private const float FontH1 = 20f;
    private const float FontH2 = 13f;
    private const float FontRoomTitle = 18f;
    private const float FontRoomName = 12f;
    private const float FontHeaderTitle = 15f;
    private const float FontBadge = 9f;
    private const float FontTable = 9.5f;

    /// <summary>
    /// Runs once before the first use of the class, so every Generate call finds the resolver
    /// registered and the license set.
    /// </summary>
    static AnalysisReportGenerator()
    {
        // Register the native library resolver before QuestPDF is touched.
        QuestPdfNative.EnsureResolver();
        // Set here, ahead of any Document.Create, so the license is already configured when a
        // document is generated.
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Generates the analysis PDF. The render runs on the invariant culture;
    /// the caller's culture is restored afterwards.
    /// </summary>
    public static void Generate(string filePath, BatchAnalysisResult result, ReportMetadata metadata,
        IReadOnlyList<LogEntry> logEntries, AnalysisSettings settings)
    {
        // "F1"/"F2" formatting and the date string would otherwise follow the caller's culture,
        // e.g. "3,45" instead of "3.45" under a comma-decimal culture; the finally block restores
        // it even when rendering throws.
        var previousCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            GenerateInternal(filePath, result, metadata, logEntries, settings);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = previousCulture;
        }
    }

    private static void GenerateInternal(string filePath, BatchAnalysisResult result, ReportMetadata metadata,
        IReadOnlyList<LogEntry> logEntries, AnalysisSettings settings)
    {
        // Only rooms that succeeded and carry a DaylightResult reach the stats, the images and the
        // room pages; ComposeRoom relies on this filter for its null-forgiving access.
        var rooms = result.RoomResults.Where(r => r.Success && r.DaylightResult != null).ToList();
        var standard = result.DaylightStandard;
        var stats = ReportStatsBuilder.Build(rooms, standard);
        // May be null, in which case the overview leaves out the heatmap and its legend.
        var overviewImage = HeatmapImageRenderer.Render(rooms, standard);

        SimpleLogger.Info($"[Report] Composing PDF for {rooms.Count} room(s) -> {filePath}");

        // One page template covers the whole document: QuestPDF repeats the header and footer on
        // every page and flows the content column across as many pages as it needs.
        Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(1.4f, Unit.Centimetre);
                page.DefaultTextStyle(x => x.FontFamily(BodyFont).FontSize(FontBody).FontColor(QuestPDF.Helpers.Colors.Black));

                page.Header().Element(ComposeBrandBar);
                page.Footer().Element(ComposeFooter);

                page.Content().PaddingVertical(10).Column(col =>
                {
                    ComposeOverview(col, metadata, rooms, stats, overviewImage, standard);

                    foreach (var room in rooms)
                    {
                        // The break before each room starts every room on a fresh page; the break
                        // before the log does the same for the closing section, which follows the
                        // overview directly when no rooms remain.
                        col.Item().PageBreak();
                        ComposeRoom(col, room, standard);
                    }

                    col.Item().PageBreak();
                    ComposeLog(col, logEntries, settings);
                });
            });
        }).GeneratePdf(filePath);

        SimpleLogger.Info("[Report] PDF written: " + filePath);
    }

    // ----------------------------------------------------------------- chrome

    private static void ComposeBrandBar(IContainer container)
    {
        // A green rule under the bar separates it from the content on every page.
        container.BorderBottom(2).BorderColor(BrandGreen).PaddingBottom(5).Row(row =>
        {
            var logo = ReportAssets.LuxLogoPng;
            if (logo is not null)
            {
                // The logo is capped at 30 points high inside a 120-point slot and scaled with
                // FitArea to keep its proportions; without the asset the same slot holds a text
                // word mark, so the title keeps its place on the right.
                row.ConstantItem(120).AlignLeft().AlignMiddle().MaxHeight(30).Image(logo).FitArea();
            }
            else
            {
                row.ConstantItem(120).AlignLeft().AlignMiddle().Text("LUX").FontFamily(HeadingFont).FontSize(FontRoomTitle).Bold().FontColor(BrandPurpleDark);
            }
            row.RelativeItem().AlignRight().AlignMiddle().Text("Daylight Analysis Report").FontFamily(HeadingFont).FontSize(FontHeaderTitle).SemiBold().FontColor(BrandPurpleMid);
        });
    }

    private static void ComposeFooter(IContainer container)
    {
        // Three equal relative columns: a left label, the centred logo or its text fallback, and
        // the page counter on the right.
        container.BorderTop(1).BorderColor(BrandPurpleLight).PaddingTop(5).Row(row =>
        {
            row.RelativeItem().AlignLeft().AlignMiddle().Text("LUX Daylight Analysis").FontSize(FontMutedSmall).FontColor(MutedColor);
            var dralevoLogo = ReportAssets.DralevoSvg;
            if (dralevoLogo is not null)
            {
                row.RelativeItem().AlignCenter().AlignMiddle().Width(86).Svg(dralevoLogo);
            }
            else
            {
                // Fallback keeps the designed dralevo.xyz placement when the SVG is missing.
                row.RelativeItem().AlignCenter().AlignMiddle().Text("dralevo.xyz").FontSize(FontMutedSmall).FontColor(MutedColor);
            }
            row.RelativeItem().AlignRight().AlignMiddle().Text(text =>
            {
                text.DefaultTextStyle(x => x.FontSize(FontMutedSmall).FontColor(MutedColor));
                text.Span("Page ");
                // Page number and total are placeholders QuestPDF fills in during layout, giving
                // for example "Page 3 / 7".
                text.CurrentPageNumber();
                text.Span(" / ");
                text.TotalPages();
            });
        });
    }

    // ---------------------------------------------------------------- overview

    private static void ComposeOverview(ColumnDescriptor col, ReportMetadata metadata, List<RoomAnalysisResult> rooms,
        ReportStats stats, byte[]? overviewImage, string standard)
    {
        // The code "NO" selects the average-DF rule instead of the area-fraction rule; ComposeRoom
        // and ComposeLegend repeat this same string comparison rather than receiving the flag.
        var isAvgDf = standard == "NO";

        col.Item().Text("Project Overview").FontFamily(HeadingFont).FontSize(FontH1).Bold().FontColor(BrandPurpleDark);
        // Pluralises on the count: 1 gives "1 analyzed room", 3 gives "3 analyzed rooms".
        col.Item().PaddingTop(2).Text($"{rooms.Count} analyzed room{(rooms.Count == 1 ? "" : "s")}").FontColor(MutedColor);

        col.Item().PaddingTop(8).Background(Color.FromHex("#F4F2F8")).Padding(8).Row(row =>
        {
            row.RelativeItem().Column(c =>
            {
                MetaLine(c, "Project", metadata.ProjectName);
                MetaLine(c, "Project No.", metadata.ProjectNumber);
                MetaLine(c, "Model", metadata.DocumentTitle);
            });
            row.RelativeItem().Column(c =>
            {
                // A blank client or address is shown as a dash so the line is not left empty; the
                // project fields are printed as given.
                MetaLine(c, "Client", string.IsNullOrWhiteSpace(metadata.ClientName) ? "—" : metadata.ClientName);
                MetaLine(c, "Address", string.IsNullOrWhiteSpace(metadata.Address) ? "—" : metadata.Address);
                MetaLine(c, "Date", metadata.GeneratedAt.ToString("yyyy-MM-dd HH:mm"));
            });
        });

        // The spacing reuses the 12-point room-name size; the same pattern uses FontH1 and
        // FontStatValue as padding elsewhere.
        col.Item().PaddingTop(FontRoomName).Text("Results across all rooms").FontFamily(HeadingFont).FontSize(FontH2).Bold().FontColor(BrandPurpleMid);

        // With "NO" this yields four cards, one full row; other standards yield five, so
        // StatCardRows adds a second row holding one card and three blank slots.
        var cards = new List<(string Label, string Value)>();
        if (isAvgDf)
        {
            cards.Add(("Average DF", stats.AverageDF.ToString("F2")));
        }
        else
        {
            cards.Add(("Compliance", $"{stats.CompliancePercentage:F1}%"));
            cards.Add(("Compliant Area", $"{stats.CompliantArea_m2:F2} m²"));
        }
        cards.Add(("Total Room Area", $"{stats.AnalyzedArea_m2:F2} m²"));
        cards.Add(("Compliant Rooms", $"{stats.CompliantRooms} / {stats.RoomCount}"));
        // The threshold figures are literals here and are repeated in ComposeRoom and
        // ComposeLegend, so a change to one has to be made in all three.
        cards.Add(("DF Threshold", isAvgDf ? "avg ≥ 2.0%" : "≥ 1.0 / 50%"));

        StatCardRows(col, cards);

        if (overviewImage is not null)
        {
            col.Item().PaddingTop(FontRoomName).Text("Daylight Factor — all rooms (top view)").FontFamily(HeadingFont).FontSize(FontH2).Bold().FontColor(BrandPurpleMid);
            col.Item().PaddingTop(4).AlignCenter().MaxHeight(280).Image(overviewImage).FitArea();
            ComposeLegend(col, standard);
        }

        // The disclaimer is added whether or not the overview image exists.
        ComposeDisclaimer(col);
    }

    private static void ComposeDisclaimer(ColumnDescriptor col)
    {
        // A left accent border and a tinted background set the notice apart from the stat cards
        // above it.
        col.Item().PaddingTop(FontStatValue)
            .BorderLeft(3).BorderColor(Color.FromHex("#B26B00"))
            .Background(Color.FromHex("#FFF8EE"))
            .Padding(8)
            .Text("These results are estimates for design development purposes only and should not be considered final. " +
                  "For official or regulatory assessments, please perform a validated daylight simulation using LUX Certify " +
                  "or another validated simulation tool.")
            .FontSize(FontMutedSmall)
            .FontColor(Color.FromHex("#5C3A00"));
    }

    // ------------------------------------------------------------------ rooms

    private static void ComposeRoom(ColumnDescriptor col, RoomAnalysisResult room, string standard)
    {
        // Safe to dereference only because GenerateInternal dropped rooms without a
        // DaylightResult.
        var dl = room.DaylightResult!;
        var isAvgDf = standard == "NO";
        // The badge uses IsCompliantFor; the text line under it only reports the figures and does
        // not decide compliance.
        var compliant = dl.IsCompliantFor(standard);

        col.Item().Row(row =>
        {
            row.RelativeItem().AlignMiddle().Text(text =>
            {
                text.Span("Room " + room.RoomNumber).FontFamily(HeadingFont).FontSize(FontRoomTitle).Bold().FontColor(BrandPurpleDark);
                // A placeholder name of "N/A" is hidden like a blank one, so only the room number
                // is shown.
                if (!string.IsNullOrWhiteSpace(room.RoomName) && room.RoomName != "N/A")
                {
                    text.Span("  " + room.RoomName).FontFamily(HeadingFont).FontSize(FontRoomName).FontColor(MutedColor);
                }
            });

            // A fixed 175-point column keeps the badge and its line right-aligned whatever the
            // length of the title.
            row.ConstantItem(175).AlignMiddle().Column(c =>
            {
                c.Item().AlignRight().Element(x => ComplianceBadge(x, compliant));
                var complianceLine = isAvgDf
                    ? $"avg DF {dl.AverageDF:F2}% (≥ 2.0% required)"
                    : $"{dl.CompliancePercentage:F1}% of area ≥ DF 1.0 (≥ 50% required)";
                c.Item().PaddingTop(3).AlignRight().Text(complianceLine).FontSize(FontMutedSmall).FontColor(MutedColor);
            });
        });

        // A missing payload or room info gives 0.0, printed as "0.00 m", which looks the same as a
        // room at terrain level.
        var heightOverTerrain = room.ViewerPayload?.RoomInfo?.HeightOverTerrain ?? 0.0;
        // With "NO" there are five cards (Average, Min, Max, Room Area, Height): one row of four
        // plus one card and three blanks. Other standards give six: one row of four plus two cards
        // and two blanks.
        var stats = new List<(string label, string value)>();
        if (isAvgDf) stats.Add(("Average DF", dl.AverageDF.ToString("F2")));
        stats.Add(("Min DF", dl.MinDF.ToString("F2")));
        stats.Add(("Max DF", dl.MaxDF.ToString("F2")));
        if (!isAvgDf) stats.Add(("Compliance", $"{dl.CompliancePercentage:F1}%"));
        stats.Add(("Room Area", $"{dl.AnalyzedArea_m2:F2} m²"));
        if (!isAvgDf) stats.Add(("Compliant Area", $"{dl.CompliantArea_m2:F2} m²"));
        stats.Add(("Height over Terrain", $"{heightOverTerrain:F2} m"));
        StatCardRows(col, stats);

        // A fresh single-room image is rendered for each page, separate from the combined overview
        // image; a null result leaves out both the image and the legend.
        var roomImage = HeatmapImageRenderer.Render(new List<RoomAnalysisResult> { room }, standard);
        if (roomImage is not null)
        {
            col.Item().PaddingTop(10).AlignCenter().MaxHeight(280).Image(roomImage).FitArea();
            ComposeLegend(col, standard);
        }

        // A missing payload becomes empty lists, so the window and door sections are left out
        // rather than failing.
        var windows = room.ViewerPayload?.Windows ?? new List<WindowPayload>();
        var doors = room.ViewerPayload?.Doors ?? new List<DoorPayload>();

        if (windows.Count > 0)
        {
            col.Item().PaddingTop(FontRoomName).Text($"Windows ({windows.Count})").FontFamily(HeadingFont).FontSize(FontH2).Bold().FontColor(BrandPurpleMid);
            // Windows and doors are both mapped to OpeningRow so they share one table layout; the
            // "W" prefix numbers rows W1, W2 and so on.
            col.Item().PaddingTop(3).Element(c => OpeningTable(
                c, "W", windows.Select(w => new OpeningRow(w.Width, w.Height, w.SillHeight, w.GlazingRatio, w.Confidence))));
        }

        if (doors.Count > 0)
        {
            col.Item().PaddingTop(10).Text($"Doors ({doors.Count})").FontFamily(HeadingFont).FontSize(FontH2).Bold().FontColor(BrandPurpleMid);
            col.Item().PaddingTop(3).Element(c => OpeningTable(
                c, "D", doors.Select(d => new OpeningRow(d.Width, d.Height, d.SillHeight, d.GlazingRatio, d.Confidence))));
        }
    }

    // -------------------------------------------------------------- warnings

    private static void ComposeLog(ColumnDescriptor col, IReadOnlyList<LogEntry> logEntries, AnalysisSettings? settings)
    {
        // A null argument falls back to a new AnalysisSettings, so the parameter block always
        // appears with default values.
        var resolvedSettings = settings ?? new AnalysisSettings();
        ComposeSimulationParameters(col, resolvedSettings);

        col.Item().PaddingTop(FontH1).Text("Warnings & Errors").FontFamily(HeadingFont).FontSize(FontH1).Bold().FontColor(BrandPurpleDark);

        // When the filtered list is empty, a short notice replaces the table and the method
        // returns early.
        var entries = ReportStatsBuilder.FilterWarningsAndErrors(logEntries);
        if (entries.Count == 0)
        {
            col.Item().PaddingTop(6).Text("No warnings or errors were logged during the last analysis.").FontColor(MutedColor);
            return;
        }

        // Pluralises on the count: 1 gives "1 entry", 2 gives "2 entries".
        col.Item().PaddingTop(2).Text($"{entries.Count} entr{(entries.Count == 1 ? "y" : "ies")} from the last analysis").FontColor(MutedColor);

        col.Item().PaddingTop(8).Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // A fixed 55-point level column; the message column takes the remaining width.
                c.ConstantColumn(55);
                c.RelativeColumn();
            });

            // QuestPDF repeats a table header on each page the table spans.
            table.Header(header =>
            {
                header.Cell().Element(HeaderCell).Text("Level");
                header.Cell().Element(HeaderCell).Text("Message");
            });

            foreach (var entry in entries)
            {
                // WARN entries get amber text; every other level returned by the filter gets
                // NonCompliantColor.
                var levelColor = entry.Level == LogLevel.WARN ? Color.FromHex("#B26B00") : NonCompliantColor;
                table.Cell().Element(BodyCell).Text(entry.Level.ToString()).Bold().FontColor(levelColor);
                table.Cell().Element(BodyCell).Text(entry.Message);
            }
        });
    }

    /// <summary>
    /// Compact two-column summary of the material parameters, placed at the start of the
    /// Warnings &amp; Errors page.
    /// </summary>
    private static void ComposeSimulationParameters(ColumnDescriptor col, AnalysisSettings settings)
    {
        col.Item().Text("Simulation Parameters").FontFamily(HeadingFont).FontSize(FontH1).Bold().FontColor(BrandPurpleDark);
        col.Item().PaddingTop(2).Text("Material values used for this analysis run").FontColor(MutedColor);

        col.Item().PaddingTop(8).Background(Color.FromHex("#F4F2F8")).Padding(8).Row(row =>
        {
            row.RelativeItem().Column(c =>
            {
                // Each value goes through AnalysisSettings.ToPercent and is printed with no
                // decimals.
                SimParamLine(c, "Glass Transmittance", $"{AnalysisSettings.ToPercent(settings.GlassTransmittance):F0}%");
                SimParamLine(c, "Ceiling Reflectance", $"{AnalysisSettings.ToPercent(settings.CeilingReflectance):F0}%");
                SimParamLine(c, "Wall Reflectance", $"{AnalysisSettings.ToPercent(settings.WallReflectance):F0}%");
                SimParamLine(c, "Floor Reflectance", $"{AnalysisSettings.ToPercent(settings.FloorReflectance):F0}%");
                SimParamLine(c, "Frame Reflectance", $"{AnalysisSettings.ToPercent(settings.FrameReflectance):F0}%");
            });
            row.RelativeItem().Column(c =>
            {
                SimParamLine(c, "Facade Reflectance", $"{AnalysisSettings.ToPercent(settings.FacadeReflectance):F0}%");
                SimParamLine(c, "Balcony Reflectance", $"{AnalysisSettings.ToPercent(settings.BalconyReflectance):F0}%");
                SimParamLine(c, "Context Reflectance", $"{AnalysisSettings.ToPercent(settings.ContextReflectance):F0}%");
                SimParamLine(c, "Terrain Reflectance", $"{AnalysisSettings.ToPercent(settings.TerrainReflectance):F0}%");
                // Read from settings, whereas the rest of the report branches on
                // result.DaylightStandard.
                SimParamLine(c, "Standard", settings.DaylightStandard);
            });
        });
    }

    private static void SimParamLine(ColumnDescriptor col, string label, string value)
    {
        col.Item().PaddingVertical(1.5f).Row(row =>
        {
            // Same layout as MetaLine but with a 130-point label column for the longer parameter
            // names.
            row.ConstantItem(130).Text(label).FontSize(FontMutedSmall).FontColor(MutedColor);
            row.RelativeItem().Text(value).FontSize(FontBody).SemiBold();
        });
    }

    // ------------------------------------------------------------- primitives

    private static void MetaLine(ColumnDescriptor col, string label, string value)
    {
        col.Item().PaddingVertical(1.5f).Row(row =>
        {
            row.ConstantItem(80).Text(label).FontSize(FontMutedSmall).FontColor(MutedColor);
            row.RelativeItem().Text(value).FontSize(FontBody).SemiBold();
        });
    }

    private static void StatCardRows(ColumnDescriptor col, IReadOnlyList<(string Label, string Value)> cards)
    {
        // Four cards per row; a shorter final row is padded with blank slots so card widths stay
        // equal across rows.
        const int perRow = 4;
        for (int i = 0; i < cards.Count; i += perRow)
        {
            col.Item().PaddingTop(4).Row(row =>
            {
                // Example with five cards: i = 0 draws four; i = 4 gives count = min(4, 1) = 1,
                // then three blanks follow.
                var count = Math.Min(perRow, cards.Count - i);
                for (int j = 0; j < count; j++)
                {
                    StatCard(row, cards[i + j].Label, cards[i + j].Value);
                }
                // Pad the row out so a partial last row keeps fixed card widths.
                for (int j = count; j < perRow; j++)
                {
                    StatCard(row, "", "");
                }
            });
        }
    }

    private static void StatCard(RowDescriptor row, string label, string value)
    {
        // A blank slot keeps the same outer padding and relative width as a real card but has no
        // border or text.
        if (string.IsNullOrEmpty(label) && string.IsNullOrEmpty(value))
        {
            row.RelativeItem().Padding(3);
            return;
        }

        row.RelativeItem().Padding(3).Border(1).BorderColor(BrandPurpleLight).Padding(6).Column(col =>
        {
            col.Item().Text(label).FontSize(FontMutedSmall).FontColor(MutedColor);
            col.Item().PaddingTop(2).Text(value).FontFamily(HeadingFont).FontSize(FontStatValue).SemiBold().FontColor(BrandPurpleDark);
        });
    }

    private static void ComplianceBadge(IContainer container, bool compliant)
    {
        // The background colour and the label both come from the one flag, so colour and wording
        // cannot disagree.
        container
            .Background(compliant ? CompliantColor : NonCompliantColor)
            .PaddingVertical(4)
            .PaddingHorizontal(8)
            .AlignCenter()
            .Text(compliant ? "COMPLIANT" : "NOT COMPLIANT")
            .Bold()
            .FontSize(FontBadge)
            .FontColor(QuestPDF.Helpers.Colors.White);
    }

    private static void ComposeLegend(ColumnDescriptor col, string standard)
    {
        var isAvgDf = standard == "NO";
        // The legend is a centred 280-point block: the colour bar, an optional threshold marker,
        // end labels and the rule text.
        col.Item().PaddingTop(6).AlignCenter().Width(280).Column(legend =>
        {
            legend.Item().Border(0.75f).BorderColor(BrandPurpleLight).Height(10).Layers(layers =>
            {
                layers.PrimaryLayer().Row(bar =>
                {
                    // 64 equal swatches sample DF 0 to 10: i = 0 gives 0, i = 63 gives 10, a step
                    // of about 0.159; the scale stops at 10, hence the "10+" label.
                    for (int i = 0; i < 64; i++)
                    {
                        var df = (i / 63.0) * 10.0;
                        bar.RelativeItem().Background(LegendColor(df));
                    }
                });

                if (!isAvgDf)
                {
                    // An overlay layer splits the width 1:9 around a 2.6-point white line, so the
                    // line falls at one tenth of the bar, which is DF 1.0 on the 0–10 scale.
                    layers.Layer().Row(line =>
                    {
                        line.RelativeItem();     // DF 0 to 1.0
                        line.ConstantItem(2.6f).Background(QuestPDF.Helpers.Colors.White);
                        line.RelativeItem(9f);   // to the end of the bar
                    });
                }
            });

            if (!isAvgDf)
            {
                // The arrow and label rows use the same 1:9 split, so ▲ and "1.0" line up under
                // the white line; AutoItem takes only the width of its text.
                legend.Item().PaddingTop(1).Row(arrow =>
                {
                    arrow.RelativeItem(1);
                    arrow.AutoItem().AlignCenter().Text("▲").FontSize(7).FontColor(BrandPurpleDark);
                    arrow.RelativeItem(9);
                });

                legend.Item().PaddingTop(2).Row(labels =>
                {
                    labels.RelativeItem(1).AlignLeft().Text("DF 0").FontSize(FontLegend).FontColor(MutedColor);
                    labels.AutoItem().AlignCenter().Text(1.0.ToString("F1")).FontSize(FontLegend).SemiBold().FontColor(BrandPurpleDark);
                    labels.RelativeItem(9).AlignRight().Text("10+").FontSize(FontLegend).FontColor(MutedColor);
                });
            }
            else
            {
                // Under the average-DF rule no point on the bar is marked; only the two end labels
                // are shown.
                legend.Item().PaddingTop(2).Row(labels =>
                {
                    labels.RelativeItem().AlignLeft().Text("DF 0").FontSize(FontLegend).FontColor(MutedColor);
                    labels.RelativeItem().AlignRight().Text("10+").FontSize(FontLegend).FontColor(MutedColor);
                });
            }

            legend.Item().AlignCenter().PaddingTop(1).Text(isAvgDf
                    ? "Compliance threshold: average DF ≥ 2.0%"
                    : "Compliance threshold: DF ≥ 1.0 on ≥ 50% of floor area")
                .FontSize(FontLegend).FontColor(MutedColor);
        });
    }

    /// <summary>
    /// Continuous colour scale for the legend bar: blue -> red -> yellow -> white.
    /// </summary>
    private static Color LegendColor(double df)
    {
        // Linear interpolation across three segments; callers pass values from 0 to 10. Casts to
        // byte truncate: DF 1.0 gives t = 0.5, r = 107, b = 148; DF 3.5 gives g = 127, b = 20; DF
        // 7.5 gives b = 125.
        byte r, g, b;
        if (df <= 2.0)
        {
            // Blue -> Red (0% - 2%)
            double t = df / 2.0;
            r = (byte)(0 + 214 * t);
            g = 0;
            b = (byte)(255 - 214 * t);
        }
        else if (df <= 5.0)
        {
            // Red -> Yellow (2% - 5%)
            double t = (df - 2.0) / 3.0;
            r = 255;
            g = (byte)(0 + 255 * t);
            b = (byte)(41 - 41 * t);
        }
        else
        {
            // Yellow -> White (5% - 10%)
            double t = (df - 5.0) / 5.0;
            r = 255;
            g = 255;
            b = (byte)(0 + 250 * t);
        }

        return Color.FromHex($"#{r:X2}{g:X2}{b:X2}");
    }

    /// <summary>
    /// An immutable row that lets windows and doors share OpeningTable.
    /// </summary>
    private readonly struct OpeningRow
    {
        public OpeningRow(double width, double height, double sillHeight, double glazingRatio, string confidence)
        {
            Width = width;
            Height = height;
            SillHeight = sillHeight;
            GlazingRatio = glazingRatio;
            Confidence = confidence;
        }

        public double Width { get; }
        public double Height { get; }
        public double SillHeight { get; }
        public double GlazingRatio { get; }
        public string Confidence { get; }
    }

    private static void OpeningTable(IContainer container, string prefix, IEnumerable<OpeningRow> rows)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                // A 35-point index column, then five equal columns for the measurements, glazing
                // and confidence.
                c.ConstantColumn(35);
                c.RelativeColumn();
                c.RelativeColumn();
                c.RelativeColumn();
                c.RelativeColumn();
                c.RelativeColumn();
            });

            table.Header(header =>
            {
                header.Cell().Element(HeaderCell).Text("#");
                header.Cell().Element(HeaderCell).Text("Width (m)");
                header.Cell().Element(HeaderCell).Text("Height (m)");
                header.Cell().Element(HeaderCell).Text("Sill (m)");
                header.Cell().Element(HeaderCell).Text("Glazing");
                header.Cell().Element(HeaderCell).Text("Confidence");
            });

            // Numbering is 1-based and joined to the prefix, so the first door row reads "D1".
            int index = 1;
            foreach (var r in rows)
            {
                table.Cell().Element(BodyCell).Text($"{prefix}{index++}").SemiBold();
                table.Cell().Element(BodyCell).Text(r.Width.ToString("F2"));
                table.Cell().Element(BodyCell).Text(r.Height.ToString("F2"));
                table.Cell().Element(BodyCell).Text(r.SillHeight.ToString("F2"));
                // The ratio is scaled and rounded to a whole percent: 0.456 becomes "46%".
                table.Cell().Element(BodyCell).Text($"{r.GlazingRatio * 100:F0}%");
                // A blank confidence is shown as a dash.
                table.Cell().Element(BodyCell).Text(string.IsNullOrWhiteSpace(r.Confidence) ? "—" : r.Confidence);
            }
        });
    }

    /// <summary>
    /// Used through Element(...), so the style applies to the text placed in the returned
    /// container; the log and opening tables share it.
    /// </summary>
    private static IContainer HeaderCell(IContainer container) =>
        container
            .Background(BrandPurpleMid)
            .PaddingVertical(4)
            .PaddingHorizontal(5)
            .DefaultTextStyle(x => x.FontColor(QuestPDF.Helpers.Colors.White).FontSize(FontTable).SemiBold());

    /// <summary>
    /// Each body row gets a thin bottom rule and the same padding as the header, so the columns
    /// stay aligned.
    /// </summary>
    private static IContainer BodyCell(IContainer container) =>
        container
            .BorderBottom(1)
            .BorderColor(Color.FromHex("#E2DEEC"))
            .PaddingVertical(4)
            .PaddingHorizontal(5)
            .DefaultTextStyle(x => x.FontSize(FontTable));
}

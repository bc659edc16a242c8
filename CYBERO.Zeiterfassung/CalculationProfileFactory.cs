/*
 * Builds a fixed Austrian fallback calculation profile as one hard-coded ConfigProfile, including
 * shift and target-time settings, the daily-allowance ("Tagesgang") settings, a small tree of
 * time-classification rules and a per-country allowance table. CreateDefaultProfile only delegates
 * to CreateKvGueterbefoerderungAT, so both return the same content. Each call builds a new object
 * graph from literals, so the class keeps no state and callers may change the returned profile
 * without affecting later calls. All durations and clock times are in minutes, counted from
 * midnight for clock times.
 */
using System.Collections.Generic;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung;

/// <summary>
/// Factory für das KV-Güterbeförderung-Standardprofil (2026, Österreich).
/// Wird als Fallback verwendet.
/// Stellt auch die Diäten je Land bereit.
/// </summary>
public class CalculationProfileFactory
{
    /// <summary>
    /// Erstellt das Standard-Profil KV-Güterbeförderung AT 2026.
    /// </summary>
    public static ConfigProfile CreateDefaultProfile() => CreateKvGueterbefoerderungAT();

    /// <summary>
    /// Erstellt das vollständige KV-Güterbeförderung-Profil für Österreich.
    /// </summary>
    public static ConfigProfile CreateKvGueterbefoerderungAT()
    {
        // Times in the initializer are minutes: SchichtTrennZeit 420 = 7 × 60, NazMo to NazFr 480
        // = 8 × 60 each, and NazWoche 2400 = 5 × 480, with Saturday and Sunday at 0. TgSchwelle2
        // is set to null while both other thresholds are 180. Regeln and Diaeten are collection
        // initializers without "new". By the C# rules this calls Add on the collections that
        // ConfigProfile already holds after construction, so those properties must be non-null
        // there, or a NullReferenceException is thrown. The allowance amounts use the decimal
        // suffix m, so cent values such as 27.60 are stored exactly.
        return new ConfigProfile
        {
            IsoCode = "AT",
            Bezeichnung = "Fallback (KV-Güterbeförderung 2026 AT)",

            // ── SCHICHTEN ────────────────────────────────────────────────────
            SchichtTrennZeit = 420, // 7 Std.
            MinPause = 15,

            // ── SOLLZEITEN ───────────────────────────────────────────────────
            NazWoche = 2400,  // 40 Std.
            NazMo = 480,   // 8 Std.
            NazDi = 480,
            NazMi = 480,
            NazDo = 480,
            NazFr = 480,
            NazSa = 0,     // Samstag arbeitsfrei
            NazSo = 0,     // Sonntag arbeitsfrei

            // ── TAGESGANG-LOGIK ──────────────────────────────────────────────
            TgCalcMode = TgCalcMode.Aliquot12,
            TgZeitMode = TgZeitMode.Kalendertag,
            TgSchwelle1 = 180,   // Schwelle 1
            TgSchwelle2 = null,  // Schwelle 2: entfällt
            TgSchwelleA = 180,   // aliquote Tagesgang-Schwelle

            // ── REGELN ───────────────────────────────────────────────────────
            Regeln =
            {
                new()
                {
                    // Rule 1 is the first top-level rule; top-level Idx runs 1 to 6 in list order
                    // and Ids 1 to 7 are unique across the whole tree. Its window starts later
                    // than it ends, ZeitVon 1200 = 20 × 60 and ZeitBis 300 = 5 × 60, so it spans
                    // midnight from 20:00 to 05:00. With ZeitgruppeSrcID null it names no source
                    // time group, unlike rules 2, 3, 6 and 7 which take group 20. Its nested rule
                    // list holds a child with its own Idx numbering, starting again at 1.
                    Id = 1, Bezeichnung = "Nachtstunden", Idx = 1,
                    ZeitgruppeSrcID = null,
                    Tag = 63, // ALL
                    ZeitVon = 1200, // 20:00 Uhr
                    ZeitBis = 300,  // 05:00 Uhr
                    ZeitgruppeDestId = 30, // Nachtstunden
                    Regeln = new List<ProfileRule>
                    {
                        new ProfileRule
                        {
                            // The child repeats its parent's 20:00–05:00 window, but only for
                            // source group 20, and sends that time to group 200. ParentId = 1 is
                            // set by hand to match the enclosing rule's Id, since nothing in this
                            // initializer derives it from the nesting, so changing either Id means
                            // changing both. Rule 3 below covers the other part of the day for
                            // group 20, from 300 to 1200. Together the two windows add up to 1440
                            // minutes, the same full-day span that rules 4 and 5 use with 0 to
                            // 1440. Rules 6 and 7 set FixMonat and FixTag instead of a time
                            // window.
                            Id = 2, Bezeichnung = "Nachtüberstunden 100%", Idx = 1,
                            ParentId = 1,
                            ZeitgruppeSrcID = 20, // Überstunden
                            Tag = 63, // ALL
                            ZeitVon = 1200, // 20:00 Uhr
                            ZeitBis = 300,  // 05:00 Uhr
                            ZeitgruppeDestId = 200  // Dekungsklasse 100 % Überstunden
                        }
                    }
                },

                new()
                {
                    Id = 3, Bezeichnung = "50%ige Überstunden", Idx = 2,
                    ZeitgruppeSrcID = 20,  // Überstunden
                    Tag = 63, // ALL
                    ZeitVon = 300, // 05:00 Uhr
                    ZeitBis = 1200,  // 20:00 Uhr
                    ZeitgruppeDestId = 150  // Dekungsklasse 50 % Überstunden
                },
                new()
                {
                    Id = 4, Bezeichnung = "100% Sonntag", Idx = 3,
                    Tag = 64, // SUNDAY
                    ZeitVon = 0, // von 0
                    ZeitBis = 1440, // bis 1.440
                    ZeitgruppeDestId = 200  // Dekungsklasse 100 % Überstunden
                },
                new()
                {
                    Id = 5, Bezeichnung = "100% Sonntag", Idx = 4,
                    Tag = 128, // HOLY
                    ZeitVon = 0, // von 0
                    ZeitBis = 1440, // bis 1.440
                    ZeitgruppeDestId = 200  // Dekungsklasse 100 % Überstunden
                },
                new()
                {
                    Id = 6, Bezeichnung = "100% am 24.12", Idx = 5,
                    ZeitgruppeSrcID = 20, // Überstunden
                    FixMonat = 12, // 12 -> Dezember
                    FixTag = 24, // 24 -> 24
                    ZeitgruppeDestId = 200  // Dekungsklasse 100 % Überstunden
                },
                new()
                {
                    Id = 7, Bezeichnung = "100% am 24.12", Idx = 6,
                    ZeitgruppeSrcID = 20, // Überstunden
                    FixMonat = 12, // 12 -> Dezember
                    FixTag = 31, // 31 -> 31
                    ZeitgruppeDestId = 200  // Dekungsklasse 100 % Überstunden
                }
            },

            // ── DIÄTEN ───────────────────────────────────────────────────────
            Diaeten =
            {
                new() { IsoCode = "AT",  Tagesgeld = 27.60m, Nachtgeld = 15.00m, Tagesgeld2 = 27.60m, Nachtgeld2 = 15.00m },
                new() { IsoCode = "AL",  Tagesgeld = 23.62m, Nachtgeld = 17.54m, Tagesgeld2 = 27.90m, Nachtgeld2 = 20.90m },
                new() { IsoCode = "BY",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "BE",  Tagesgeld = 29.80m, Nachtgeld = 18.98m, Tagesgeld2 = 35.30m, Nachtgeld2 = 22.70m },
                new() { IsoCode = "BA",  Tagesgeld = 25.94m, Nachtgeld = 19.75m, Tagesgeld2 = 31.00m, Nachtgeld2 = 23.30m },
                new() { IsoCode = "BG",  Tagesgeld = 25.94m, Nachtgeld = 18.98m, Tagesgeld2 = 31.00m, Nachtgeld2 = 22.70m },
                new() { IsoCode = "DK",  Tagesgeld = 34.88m, Nachtgeld = 34.88m, Tagesgeld2 = 41.40m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "DE",  Tagesgeld = 29.80m, Nachtgeld = 23.62m, Tagesgeld2 = 35.30m, Nachtgeld2 = 27.90m },
                new() { IsoCode = "EE",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "FI",  Tagesgeld = 34.88m, Nachtgeld = 34.88m, Tagesgeld2 = 41.40m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "FR",  Tagesgeld = 27.48m, Nachtgeld = 20.19m, Tagesgeld2 = 32.70m, Nachtgeld2 = 24.00m },
                new() { IsoCode = "GR",  Tagesgeld = 24.06m, Nachtgeld = 19.75m, Tagesgeld2 = 28.60m, Nachtgeld2 = 23.30m },
                new() { IsoCode = "GB",  Tagesgeld = 31.02m, Nachtgeld = 30.57m, Tagesgeld2 = 36.80m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "IE",  Tagesgeld = 31.02m, Nachtgeld = 27.91m, Tagesgeld2 = 36.80m, Nachtgeld2 = 33.10m },
                new() { IsoCode = "IS",  Tagesgeld = 32.01m, Nachtgeld = 26.49m, Tagesgeld2 = 37.90m, Nachtgeld2 = 31.40m },
                new() { IsoCode = "IT",  Tagesgeld = 30.14m, Nachtgeld = 23.62m, Tagesgeld2 = 35.80m, Nachtgeld2 = 27.90m },
                new() { IsoCode = "YU",  Tagesgeld = 25.94m, Nachtgeld = 19.75m, Tagesgeld2 = 31.00m, Nachtgeld2 = 23.30m },
                new() { IsoCode = "HR",  Tagesgeld = 25.94m, Nachtgeld = 19.75m, Tagesgeld2 = 31.00m, Nachtgeld2 = 23.30m },
                new() { IsoCode = "LV",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "LI",  Tagesgeld = 23.29m, Nachtgeld = 15.45m, Tagesgeld2 = 30.70m, Nachtgeld2 = 18.10m },
                new() { IsoCode = "LT",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "LU",  Tagesgeld = 29.80m, Nachtgeld = 18.98m, Tagesgeld2 = 35.30m, Nachtgeld2 = 22.70m },
                new() { IsoCode = "MT",  Tagesgeld = 25.27m, Nachtgeld = 25.27m, Tagesgeld2 = 30.10m, Nachtgeld2 = 30.10m },
                new() { IsoCode = "MD",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "NL",  Tagesgeld = 29.80m, Nachtgeld = 23.62m, Tagesgeld2 = 35.30m, Nachtgeld2 = 27.90m },
                new() { IsoCode = "NO",  Tagesgeld = 36.08m, Nachtgeld = 34.88m, Tagesgeld2 = 42.90m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "PL",  Tagesgeld = 27.48m, Nachtgeld = 21.19m, Tagesgeld2 = 32.70m, Nachtgeld2 = 25.10m },
                new() { IsoCode = "PT",  Tagesgeld = 23.62m, Nachtgeld = 18.98m, Tagesgeld2 = 27.90m, Nachtgeld2 = 22.70m },
                new() { IsoCode = "RO",  Tagesgeld = 31.02m, Nachtgeld = 22.84m, Tagesgeld2 = 36.80m, Nachtgeld2 = 27.30m },
                new() { IsoCode = "RU",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "SE",  Tagesgeld = 36.08m, Nachtgeld = 34.88m, Tagesgeld2 = 42.90m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "CH",  Tagesgeld = 31.02m, Nachtgeld = 27.48m, Tagesgeld2 = 36.80m, Nachtgeld2 = 32.70m },
                new() { IsoCode = "SK",  Tagesgeld = 23.62m, Nachtgeld = 13.47m, Tagesgeld2 = 27.90m, Nachtgeld2 = 15.90m },
                new() { IsoCode = "SI",  Tagesgeld = 25.94m, Nachtgeld = 19.75m, Tagesgeld2 = 31.00m, Nachtgeld2 = 23.30m },
                new() { IsoCode = "ES",  Tagesgeld = 28.92m, Nachtgeld = 25.72m, Tagesgeld2 = 34.20m, Nachtgeld2 = 30.50m },
                new() { IsoCode = "CZ",  Tagesgeld = 25.94m, Nachtgeld = 20.42m, Tagesgeld2 = 31.00m, Nachtgeld2 = 24.40m },
                new() { IsoCode = "TR",  Tagesgeld = 25.94m, Nachtgeld = 30.57m, Tagesgeld2 = 31.00m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "UA",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "HU",  Tagesgeld = 22.40m, Nachtgeld = 22.40m, Tagesgeld2 = 26.60m, Nachtgeld2 = 26.60m },
                new() { IsoCode = "CY",  Tagesgeld = 24.06m, Nachtgeld = 25.72m, Tagesgeld2 = 28.60m, Nachtgeld2 = 30.50m },
                new() { IsoCode = "EG",  Tagesgeld = 32.01m, Nachtgeld = 34.88m, Tagesgeld2 = 37.90m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "DZ",  Tagesgeld = 34.88m, Nachtgeld = 22.84m, Tagesgeld2 = 41.40m, Nachtgeld2 = 27.00m },
                new() { IsoCode = "AO",  Tagesgeld = 36.85m, Nachtgeld = 34.76m, Tagesgeld2 = 43.60m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "ET",  Tagesgeld = 32.01m, Nachtgeld = 34.88m, Tagesgeld2 = 37.90m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "BJ",  Tagesgeld = 30.57m, Nachtgeld = 22.40m, Tagesgeld2 = 36.20m, Nachtgeld2 = 26.60m },
                new() { IsoCode = "BF",  Tagesgeld = 33.00m, Nachtgeld = 17.77m, Tagesgeld2 = 39.20m, Nachtgeld2 = 21.10m },
                new() { IsoCode = "BI",  Tagesgeld = 32.01m, Nachtgeld = 32.01m, Tagesgeld2 = 37.90m, Nachtgeld2 = 37.90m },
                new() { IsoCode = "CI",  Tagesgeld = 33.00m, Nachtgeld = 26.94m, Tagesgeld2 = 39.20m, Nachtgeld2 = 32.00m },
                new() { IsoCode = "CD",  Tagesgeld = 39.94m, Nachtgeld = 27.91m, Tagesgeld2 = 47.30m, Nachtgeld2 = 33.10m },
                new() { IsoCode = "DJ",  Tagesgeld = 38.52m, Nachtgeld = 39.94m, Tagesgeld2 = 45.80m, Nachtgeld2 = 47.30m },
                new() { IsoCode = "GA",  Tagesgeld = 38.52m, Nachtgeld = 33.67m, Tagesgeld2 = 45.80m, Nachtgeld2 = 39.90m },
                new() { IsoCode = "GM",  Tagesgeld = 36.85m, Nachtgeld = 25.27m, Tagesgeld2 = 43.60m, Nachtgeld2 = 30.10m },
                new() { IsoCode = "GH",  Tagesgeld = 36.85m, Nachtgeld = 25.27m, Tagesgeld2 = 43.60m, Nachtgeld2 = 30.10m },
                new() { IsoCode = "GN",  Tagesgeld = 36.85m, Nachtgeld = 25.27m, Tagesgeld2 = 43.60m, Nachtgeld2 = 30.10m },
                new() { IsoCode = "CM",  Tagesgeld = 38.52m, Nachtgeld = 21.41m, Tagesgeld2 = 45.80m, Nachtgeld2 = 25.30m },
                new() { IsoCode = "CV",  Tagesgeld = 23.62m, Nachtgeld = 16.56m, Tagesgeld2 = 27.90m, Nachtgeld2 = 19.60m },
                new() { IsoCode = "KE",  Tagesgeld = 29.36m, Nachtgeld = 26.94m, Tagesgeld2 = 34.90m, Nachtgeld2 = 32.00m },
                new() { IsoCode = "LR",  Tagesgeld = 33.00m, Nachtgeld = 34.88m, Tagesgeld2 = 39.20m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "LY",  Tagesgeld = 36.85m, Nachtgeld = 30.57m, Tagesgeld2 = 43.60m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "MG",  Tagesgeld = 30.57m, Nachtgeld = 30.57m, Tagesgeld2 = 36.40m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "MW",  Tagesgeld = 27.48m, Nachtgeld = 27.48m, Tagesgeld2 = 32.70m, Nachtgeld2 = 32.70m },
                new() { IsoCode = "ML",  Tagesgeld = 33.00m, Nachtgeld = 26.27m, Tagesgeld2 = 39.20m, Nachtgeld2 = 31.20m },
                new() { IsoCode = "MA",  Tagesgeld = 27.48m, Nachtgeld = 18.32m, Tagesgeld2 = 32.70m, Nachtgeld2 = 21.80m },
                new() { IsoCode = "MR",  Tagesgeld = 28.36m, Nachtgeld = 26.27m, Tagesgeld2 = 33.80m, Nachtgeld2 = 31.20m },
                new() { IsoCode = "MU",  Tagesgeld = 30.57m, Nachtgeld = 30.57m, Tagesgeld2 = 36.40m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "MZ",  Tagesgeld = 36.85m, Nachtgeld = 34.88m, Tagesgeld2 = 43.60m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "NA",  Tagesgeld = 29.36m, Nachtgeld = 28.58m, Tagesgeld2 = 34.90m, Nachtgeld2 = 34.00m },
                new() { IsoCode = "NE",  Tagesgeld = 33.00m, Nachtgeld = 17.77m, Tagesgeld2 = 39.20m, Nachtgeld2 = 21.10m },
                new() { IsoCode = "NG",  Tagesgeld = 33.00m, Nachtgeld = 28.92m, Tagesgeld2 = 39.20m, Nachtgeld2 = 34.20m },
                new() { IsoCode = "CG",  Tagesgeld = 33.00m, Nachtgeld = 22.63m, Tagesgeld2 = 39.20m, Nachtgeld2 = 26.80m },
                new() { IsoCode = "RW",  Tagesgeld = 32.01m, Nachtgeld = 32.01m, Tagesgeld2 = 37.90m, Nachtgeld2 = 37.90m },
                new() { IsoCode = "ZM",  Tagesgeld = 31.23m, Nachtgeld = 28.58m, Tagesgeld2 = 37.10m, Nachtgeld2 = 34.00m },
                new() { IsoCode = "SN",  Tagesgeld = 41.39m, Nachtgeld = 26.27m, Tagesgeld2 = 49.30m, Nachtgeld2 = 31.20m },
                new() { IsoCode = "SC",  Tagesgeld = 30.57m, Nachtgeld = 30.57m, Tagesgeld2 = 36.40m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "SL",  Tagesgeld = 36.85m, Nachtgeld = 28.92m, Tagesgeld2 = 43.60m, Nachtgeld2 = 34.20m },
                new() { IsoCode = "ZW",  Tagesgeld = 31.23m, Nachtgeld = 28.58m, Tagesgeld2 = 37.10m, Nachtgeld2 = 34.00m },
                new() { IsoCode = "SO",  Tagesgeld = 27.48m, Nachtgeld = 34.49m, Tagesgeld2 = 32.70m, Nachtgeld2 = 29.00m },
                new() { IsoCode = "ZA",  Tagesgeld = 29.36m, Nachtgeld = 28.58m, Tagesgeld2 = 34.90m, Nachtgeld2 = 34.00m },
                new() { IsoCode = "SD",  Tagesgeld = 36.85m, Nachtgeld = 34.88m, Tagesgeld2 = 43.60m, Nachtgeld2 = 41.40m },
                new() { IsoCode = "TZ",  Tagesgeld = 36.85m, Nachtgeld = 26.94m, Tagesgeld2 = 43.60m, Nachtgeld2 = 32.00m },
                new() { IsoCode = "TG",  Tagesgeld = 30.57m, Nachtgeld = 22.40m, Tagesgeld2 = 36.20m, Nachtgeld2 = 26.60m },
                new() { IsoCode = "TD",  Tagesgeld = 30.57m, Nachtgeld = 22.40m, Tagesgeld2 = 36.20m, Nachtgeld2 = 26.60m },
                new() { IsoCode = "TN",  Tagesgeld = 30.57m, Nachtgeld = 24.49m, Tagesgeld2 = 36.20m, Nachtgeld2 = 29.20m },
                new() { IsoCode = "UG",  Tagesgeld = 34.88m, Nachtgeld = 26.94m, Tagesgeld2 = 41.40m, Nachtgeld2 = 32.00m },
                new() { IsoCode = "CF",  Tagesgeld = 33.00m, Nachtgeld = 24.49m, Tagesgeld2 = 39.20m, Nachtgeld2 = 29.00m },
                new() { IsoCode = "AF",  Tagesgeld = 26.71m, Nachtgeld = 23.29m, Tagesgeld2 = 31.80m, Nachtgeld2 = 27.70m },
                new() { IsoCode = "AM",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "AZ",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "BH",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "BD",  Tagesgeld = 26.71m, Nachtgeld = 28.92m, Tagesgeld2 = 31.80m, Nachtgeld2 = 34.20m },
                new() { IsoCode = "BN",  Tagesgeld = 27.91m, Nachtgeld = 35.33m, Tagesgeld2 = 33.10m, Nachtgeld2 = 42.10m },
                new() { IsoCode = "CN",  Tagesgeld = 29.58m, Nachtgeld = 25.72m, Tagesgeld2 = 35.10m, Nachtgeld2 = 30.50m },
                new() { IsoCode = "GE",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "HK",  Tagesgeld = 39.18m, Nachtgeld = 32.01m, Tagesgeld2 = 46.40m, Nachtgeld2 = 37.90m },
                new() { IsoCode = "IN",  Tagesgeld = 26.71m, Nachtgeld = 33.67m, Tagesgeld2 = 31.80m, Nachtgeld2 = 39.90m },
                new() { IsoCode = "ID",  Tagesgeld = 33.00m, Nachtgeld = 26.94m, Tagesgeld2 = 39.20m, Nachtgeld2 = 32.00m },
                new() { IsoCode = "IQ",  Tagesgeld = 45.47m, Nachtgeld = 30.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 36.40m },
                new() { IsoCode = "IR",  Tagesgeld = 31.23m, Nachtgeld = 24.49m, Tagesgeld2 = 37.10m, Nachtgeld2 = 29.00m },
                new() { IsoCode = "IL",  Tagesgeld = 31.23m, Nachtgeld = 27.48m, Tagesgeld2 = 37.10m, Nachtgeld2 = 32.50m },
                new() { IsoCode = "JP",  Tagesgeld = 55.29m, Nachtgeld = 36.08m, Tagesgeld2 = 65.60m, Nachtgeld2 = 42.90m },
                new() { IsoCode = "YE",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "JO",  Tagesgeld = 31.23m, Nachtgeld = 27.48m, Tagesgeld2 = 37.10m, Nachtgeld2 = 32.50m },
                new() { IsoCode = "KH",  Tagesgeld = 26.49m, Nachtgeld = 26.49m, Tagesgeld2 = 31.40m, Nachtgeld2 = 31.40m },
                new() { IsoCode = "KZ",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "QA",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "KG",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "KP",  Tagesgeld = 27.48m, Nachtgeld = 27.48m, Tagesgeld2 = 32.50m, Nachtgeld2 = 32.50m },
                new() { IsoCode = "KR",  Tagesgeld = 38.31m, Nachtgeld = 27.48m, Tagesgeld2 = 45.30m, Nachtgeld2 = 32.50m },
                new() { IsoCode = "KW",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "LA",  Tagesgeld = 26.49m, Nachtgeld = 26.49m, Tagesgeld2 = 31.40m, Nachtgeld2 = 31.40m },
                new() { IsoCode = "LB",  Tagesgeld = 26.94m, Nachtgeld = 29.58m, Tagesgeld2 = 31.80m, Nachtgeld2 = 35.10m },
                new() { IsoCode = "MY",  Tagesgeld = 36.85m, Nachtgeld = 37.97m, Tagesgeld2 = 43.60m, Nachtgeld2 = 45.10m },
                new() { IsoCode = "MN",  Tagesgeld = 24.83m, Nachtgeld = 24.83m, Tagesgeld2 = 29.40m, Nachtgeld2 = 29.40m },
                new() { IsoCode = "MM",  Tagesgeld = 24.83m, Nachtgeld = 24.83m, Tagesgeld2 = 29.40m, Nachtgeld2 = 29.40m },
                new() { IsoCode = "NP",  Tagesgeld = 26.71m, Nachtgeld = 28.92m, Tagesgeld2 = 31.80m, Nachtgeld2 = 34.20m },
                new() { IsoCode = "OM",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "PK",  Tagesgeld = 23.29m, Nachtgeld = 21.19m, Tagesgeld2 = 27.70m, Nachtgeld2 = 25.10m },
                new() { IsoCode = "PH",  Tagesgeld = 27.48m, Nachtgeld = 27.48m, Tagesgeld2 = 32.50m, Nachtgeld2 = 32.50m },
                new() { IsoCode = "SA",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "SG",  Tagesgeld = 36.85m, Nachtgeld = 37.52m, Tagesgeld2 = 43.60m, Nachtgeld2 = 44.70m },
                new() { IsoCode = "LK",  Tagesgeld = 26.71m, Nachtgeld = 27.48m, Tagesgeld2 = 31.80m, Nachtgeld2 = 32.70m },
                new() { IsoCode = "SY",  Tagesgeld = 27.48m, Nachtgeld = 24.49m, Tagesgeld2 = 32.70m, Nachtgeld2 = 29.00m },
                new() { IsoCode = "TJ",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "TW",  Tagesgeld = 33.00m, Nachtgeld = 31.57m, Tagesgeld2 = 39.20m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "TH",  Tagesgeld = 33.00m, Nachtgeld = 35.33m, Tagesgeld2 = 39.20m, Nachtgeld2 = 42.10m },
                new() { IsoCode = "TM",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "UZ",  Tagesgeld = 31.02m, Nachtgeld = 25.94m, Tagesgeld2 = 36.80m, Nachtgeld2 = 31.00m },
                new() { IsoCode = "AE",  Tagesgeld = 45.47m, Nachtgeld = 31.57m, Tagesgeld2 = 54.10m, Nachtgeld2 = 37.50m },
                new() { IsoCode = "VN",  Tagesgeld = 26.49m, Nachtgeld = 26.49m, Tagesgeld2 = 31.40m, Nachtgeld2 = 31.40m },
            }
        };
    }
}

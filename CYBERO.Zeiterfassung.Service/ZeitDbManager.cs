/*
 * Turns a driver's recorded activities into stored work shifts, and saves shifts edited elsewhere.
 * CalculateDriver loads the newest stored shift and reads the activities, place tags and border
 * crossings after it. It groups the activities into shifts by their gaps, splits each shift into
 * country segments, may fold the first new shift into the stored one, runs ZeitRechner and saves.
 * GetConfigProfile picks the driver's or the Mandant's profile and fills the Natcode cache that
 * the ISO-code lookups read, so it must run before them. SetSchicht writes one shift with up to
 * three tries on concurrency conflicts and removes attachments of deleted allowances.
 */
#nullable disable
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CYBERO.Utils;
using CYBERO.Zeiterfassung.Common;
using CYBERO.Zeiterfassung.Extensions;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Service.Data;
using CYBERO.Zeiterfassung.Service.Entities;
using CYBERO.Zeiterfassung.Service.Extensions;

namespace CYBERO.Zeiterfassung.Service
{
	public class ZeitDbManager
	{
		ILogging _logging;

		/// <summary>
		/// Natcode rows cached per instance. GetConfigProfile fills the list when it is empty.
		/// NatcodeToIsoCode and IsoCodeToNatcode read only this list and return their fallbacks
		/// while it is empty.
		/// </summary>
		List<Natcode> _natcodes = new List<Natcode>();

		public ZeitDbManager(ILogging logging)
		{
			_logging = logging;
		}

		public async Task CalculateDriver(ZeitDbContext context, Fahrer fahrer)
		{
			var start = DateTime.Now;
			_logging.WriteLog(fahrer.Id.ToString(), "Info", "ZeitCalcService.CalculateDriver", $"Driver: {fahrer.FullName}", LogLevels.StatusMsg1);

			// Stays at DateTime.MinValue when no shift is stored, so every activity, place tag and
			// crossing of the driver is loaded.
			DateTime calculateFrom = DateTime.MinValue;

			// Mandant holen für Land
			Mandant? mandant = await context.Mandant.AsNoTracking().Where(e => e.Id == fahrer.MandantId).FirstOrDefaultAsync();

			// Also fills the Natcode cache, which IsoCodeToNatcode below depends on.
			IConfigProfile profile = await GetConfigProfile(context, fahrer, mandant);

			int land = mandant?.LandID ?? 1;

			// gespeicherte Schichten holen
			List<ZeSchicht> calcList = await context.ZeSchicht
				.Where(e => e.FahrerId == fahrer.Id && e.Deleted == null)
				.OrderByDescending(e => e.Von)
				.Take(1)
				.Include(e => e.Zeitgruppen.Where(z => z.Deleted == null))
				.Include(e => e.Zulagen.Where(z => z.Deleted == null))
				.Include(e => e.Zeiten.Where(z => z.Deleted == null))
				.Include(e => e.Laender.Where(z => z.Deleted == null))
				.Include(e => e.Fahrzeuge.Where(z => z.Deleted == null))
				.AsSplitQuery()
				.ToListAsync();

			if (calcList.Count > 0)
			{
				// An open stored shift (Bis null) continues from its start, so activities after
				// its Von are read again and merged into it.
				calculateFrom = calcList[0].Bis ?? calcList[0].Von;
			}
			_logging.WriteLog(fahrer.Id.ToString(), "Debug", "ZeitCalcService.CalculateDriver", $"Calculate from: {calculateFrom}", LogLevels.DebugInfo1);

			if (calcList.Count > 0 && calcList[0].Laender.Count > 0)
			{
				// The last country of the stored shift replaces the Mandant's land as the starting
				// country for the new shifts. An ISO code missing from the cache yields 255.
				land = IsoCodeToNatcode(calcList[0].Laender.Last().IsoCode);
			}

			// Only activity codes below 4 are read. They are ordered by start because
			// DetectSchichtzeiten measures gaps between neighbouring entries.
			List<FahrerAktDetail> activities = await context.FahrerAktDetail.AsNoTracking().Where(e => e.FahrerId == fahrer.Id && e.Activity < 4).Where(e => e.Von > calculateFrom).OrderBy(e => e.Von).ToListAsync();
			_logging.WriteLog(fahrer.Id.ToString(), "Debug", "ZeitCalcService.CalculateDriver", $"Activities loaded: {activities.Count()}", LogLevels.DebugInfo1);
			List<FahrerPlaceTag> places = await context.FahrerPlaceTag.AsNoTracking().Where(e => e.FahrerId == fahrer.Id && e.Zeitpunkt > calculateFrom).ToListAsync();
			_logging.WriteLog(fahrer.Id.ToString(), "Debug", "ZeitCalcService.CalculateDriver", $"Places loaded: {places.Count()}", LogLevels.DebugInfo1);
			List<FahrerBorderCrossing> crossings = await context.FahrerBorderCrossing.AsNoTracking().Where(e => e.FahrerId == fahrer.Id && e.Zeitpunkt > calculateFrom).ToListAsync();
			_logging.WriteLog(fahrer.Id.ToString(), "Debug", "ZeitCalcService.CalculateDriver", $"Border crossings loaded: {crossings.Count()}", LogLevels.DebugInfo1);

			List<ZeSchicht> saveList = new List<ZeSchicht>();

			// Schichtzeiten erfassen
			List<WorkSchicht> schichtList = DetectSchichtzeiten(fahrer, profile, activities);
			_logging.WriteLog(fahrer.Id.ToString(), "Debug", "ZeitCalcService.CalculateDriver", $"Shifts detected: {schichtList.Count()}", LogLevels.DebugInfo1);

			// Auslandseinsätze hinzufügen
			AddCountries(fahrer, profile, schichtList, places, crossings, land);

			// evtl. letzte Schicht mit erster Schicht mergen
			if (calcList.Count > 0 && schichtList.Count > 0 && (calcList[0].Bis == null || calcList[0].Bis.Value.AddMinutes(profile.SchichtTrennZeit) > schichtList[0].Von))
			{
				// Example: stored Bis 18:00 and SchichtTrennZeit 600 mean a new shift starting
				// before 04:00 next day is folded into the stored one. calcList was loaded with
				// tracking, so the merged shift's changes are written by SaveChanges without
				// adding it again.
				MergeSchicht(calcList[0], schichtList[0], profile);
				schichtList.RemoveAt(0);
				saveList.Add(calcList[0]);
			}
			saveList.AddRange(schichtList);

			ZeitRechner rechner = new ZeitRechner(profile);
			// Runs after the merge, so the stored shift is calculated over its combined data.
			saveList.ForEach(s => rechner.BerechneSchicht(s));

			// Only the remaining new shifts are added; the merged stored shift is already tracked.
			await context.ZeSchicht.AddRangeAsync(schichtList);
			await context.SaveChangesAsync();

			_logging.WriteLog(fahrer.Id.ToString(), "Info", "ZeitCalcService.CalculateDriver", $"finished", LogLevels.StatusMsg1);
			_logging.WriteLog(fahrer.Id.ToString(), "Info", "ZeitCalcService.CalculateDriver", $"duration: {(DateTime.Now - start).ToString()}", LogLevels.Performance);
		}

		/// <summary>
		/// Walks the activities in start order and builds shifts. Gaps between entries and Activity
		/// 0 entries count as a break. A break longer than SchichtTrennZeit closes the shift, and a
		/// break shorter than MinPause counts as work. Each shift's Pause group is then set to its
		/// span minus its other groups.
		/// </summary>
		private List<WorkSchicht> DetectSchichtzeiten(Fahrer aFahrer, IConfigProfile aProfile, List<FahrerAktDetail> aActivities)
		{
			List<WorkSchicht> retList = new List<WorkSchicht>();

			WorkSchicht? schicht = null;
			FahrerAktDetail? pause = null;
			// Sums gap minutes and Activity 0 durations since the last work activity. The pause
			// record spans the same stretch as one Activity 0 entry.
			int pause_minuten = 0;

			FahrerAktDetail? last_activity = null;

			foreach (FahrerAktDetail activity in aActivities)
			{
				// evtl. Ruhezeit
				if (last_activity != null && last_activity.Bis < activity.Von)
				{
					// Example: last Bis 10:00, next Von 10:25 adds 25 minutes and opens or extends
					// the pause record.
					pause_minuten += (int)(activity.Von - last_activity.Bis).TotalMinutes;
					if (pause == null)
					{
						// Created even when no shift is open; the next work activity drops it.
						pause = new() { Von = last_activity.Bis, Bis = activity.Von, Activity = 0 };
					}
					else
					{
						pause.Bis = activity.Von;
					}
				}

				// evtl. Schicht trennen
				if (pause_minuten > aProfile.SchichtTrennZeit && schicht != null)
				{
					// The break is not recorded in the closed shift. pause_minuten keeps its value
					// until the next work activity resets it, and that activity opens a new shift.
					pause = null;
					schicht = null;
				}

				// aktuelle Zeit einer Schicht zuordnen?
				if (activity.Activity > 0)
				{
					// Pause kürzer als MinPause?
					if (pause_minuten > 0 && pause_minuten < aProfile.MinPause)
					{
						// Pause zu schichtzeit addieren
						if (schicht != null)
						{
							// Example with MinPause 15: a 10-minute break is added as Arbeit, and
							// no RZP_NACHT time is recorded for it.
							schicht.AddActivityZeit((int)Zeitgruppen.Arbeit, pause_minuten);
						}
					}
					else
					{
						if (pause != null && schicht != null)
						{
							// Breaks of at least MinPause become RZP_NACHT time from the pause
							// record's start to its end.
							schicht.AddZeit(Zeittyp.RZP_NACHT, pause.Von, pause.Bis);
						}
					}
					pause_minuten = 0;
					// evtl. Pause als neue aktivität hinzufügen
					if (pause != null)
					{
						if (schicht != null)
						{
							schicht.Activities.Add(pause);
						}
						pause = null;
					}
					// neue Schichtzeit?
					if (schicht == null)
					{
						// Opens a shift at the first work activity or after a split. Activity 0
						// entries before it are not part of the shift.
						schicht = new WorkSchicht { FahrerId = aFahrer.Id, Von = activity.Von, Bis = activity.Bis };
						retList.Add(schicht);
					}
					else
					{
						schicht.Bis = activity.Bis;
					}

					// Aktivivität hinzufügen
					if (schicht != null)
					{
						schicht.Activities.Add(activity);
					}

					// Zeiten hinzufügen
					if (schicht != null)
					{
						schicht.AddActivityZeit(activity.Activity, activity.Dauer);
					}
				}
				// Ignorierte Zeiten werden als Pause mitgesehen
				else if (activity.Activity == 0)
				{
					// Activity 0 entries only extend or create a pause record while a shift is
					// open. Negative codes match neither branch but still become last_activity.
					pause_minuten += activity.Dauer;
					if (schicht != null)
					{
						if (pause == null)
						{
							pause = new() { Von = activity.Von, Bis = activity.Bis, Activity = 0 };
						}
						else
						{
							pause.Bis = activity.Bis;
						}
					}
				}

				last_activity = activity;
			}

			// Set Arbeitszeit
			foreach(WorkSchicht ws in retList)
			{
				if (ws.Bis != null)
				{
					// Example: a shift from 08:00 to 16:00 spans 480 minutes. With Lenkzeit 300,
					// Arbeit 60 and Bereitschaft 30, Pause becomes 90.
					ws.SetActivityZeit((int)Zeitgruppen.Pause, (int)((ws.Bis - ws.Von)?.TotalMinutes ?? 0) - ws.GetZeitgruppenZeit((int)Zeitgruppen.Bereitschaft) - ws.GetZeitgruppenZeit((int)Zeitgruppen.Arbeit) - ws.GetZeitgruppenZeit((int)Zeitgruppen.Lenkzeit));
				}
			}

			return retList;
		}

		/// <summary>
		/// Merges place tags and crossings into one time-ordered list of country changes. One
		/// pointer then walks that list across the shifts, giving each shift segments from Von to
		/// Bis, one per country.
		/// </summary>
		private void AddCountries(Fahrer aFahrer, IConfigProfile aProfile, List<WorkSchicht> aSchichtList, List<FahrerPlaceTag> aPlaces, List<FahrerBorderCrossing> aCrossings, int aDefaultLand)
		{
			if (aSchichtList.Count == 0)
			{
				return;
			}

			List<IFahrerLand> laender_all = new List<IFahrerLand>();
			laender_all.AddRange(aPlaces);
			laender_all.AddRange(aCrossings);

			laender_all = laender_all.OrderBy(e => e.Zeitpunkt).ToList();

			// Keeps an entry only when its NatcodeID differs from the previous one. For example A,
			// A, B, A becomes A, B, A.
			List<IFahrerLand> laender = laender_all.Where((item, index) => index == 0 || !(laender_all[index - 1].NatcodeID == item.NatcodeID)).ToList();

			// Default-Land am Anfang einfügen
			if (laender.Count == 0 || laender[0].Zeitpunkt > aSchichtList[0].Von)
			{
				// With no change at or before the first shift, that shift starts in the default
				// land.
				laender.Insert(0, new FahrerLand() { Zeitpunkt = aSchichtList[0].Von, NatcodeID = aDefaultLand });
			}

			int cnt = 0;
			foreach (WorkSchicht schicht in aSchichtList)
			{
				// After the previous shift the pointer can sit past the end, so it steps back to
				// the last change.
				if (cnt >= laender.Count)
				{
					cnt--;
				}
				while (cnt + 1 < laender.Count && laender[cnt].Zeitpunkt < schicht.Von)
				{
					cnt++;
				}
				// Trace: changes A at 06:00 and B at 12:00, shift 08:00 to 16:00. The pointer
				// moves to B, then back to A because 12:00 is after 08:00. This gives A from 08:00
				// to 12:00 (240 minutes) and B from 12:00 to 16:00 (240 minutes).
				if (cnt > 0 && laender[cnt].Zeitpunkt > schicht.Von)
				{
					cnt--;
				}

				ZeSchichtLand s = new ZeSchichtLand();
				s.Von = schicht.Von;
				s.IsoCode = NatcodeToIsoCode(laender[cnt].NatcodeID);

				cnt++;
				while (cnt < laender.Count && laender[cnt].Zeitpunkt < schicht.Bis)
				{
					s.Bis = laender[cnt].Zeitpunkt;
					s.Dauer = (int)(s.Bis - s.Von).TotalMinutes;
					schicht.Laender.Add(s);

					s = new ZeSchichtLand();
					s.Von = laender[cnt].Zeitpunkt;
					s.IsoCode = NatcodeToIsoCode(laender[cnt].NatcodeID);
					// Marks only segments that start at a country change inside the shift.
					s.FlLeistung = 1; // verleitung auch nach Landwechsel bis Schichtende

					cnt++;
				}

				// Bis is read with .Value, so each shift must have an end here.
				s.Bis = schicht.Bis.Value;
				s.Dauer = (int)(s.Bis - s.Von).TotalMinutes;
				schicht.Laender.Add(s);
			}
		}

		private string NatcodeToIsoCode(int aNatcodeID)
		{
			// Returns an empty string when the id is not in the cache.
			return _natcodes.Where(e => e.Id == aNatcodeID).FirstOrDefault()?.IsoCode ?? "";
		}

		private int IsoCodeToNatcode(string aIsoCode)
		{
			// Returns 255 when the code is not in the cache.
			return _natcodes.Where(e => e.IsoCode == aIsoCode).FirstOrDefault()?.Id ?? 255;
		}

		/// <summary>
		/// Folds aAddSchicht into the stored aBaseSchicht: the gap between them, the end time,
		/// Zeiten, Zeitgruppen by ZgrpId and the country segments.
		/// </summary>
		private void MergeSchicht(ZeSchicht aBaseSchicht, ZeSchicht aAddSchicht, IConfigProfile aProfile)
		{
			// Pause zwischen den Schichten
			if (aBaseSchicht.Bis.HasValue)
			{
				TimeSpan pause = aAddSchicht.Von - aBaseSchicht.Bis.Value;
				// A gap of at most MinPause is added nowhere. A longer gap becomes RZP_NACHT time
				// and is added to the Pause group.
				if (pause.TotalMinutes > aProfile.MinPause)
				{
					aBaseSchicht.AddZeit(Zeittyp.RZP_NACHT, aBaseSchicht.Bis.Value, aAddSchicht.Von);
					ISchichtZgrp zgrp = aBaseSchicht.GetZeitgruppe((int)Zeitgruppen.Pause, true);
					if (zgrp != null)
					{
						zgrp.Dauer += (int)pause.TotalMinutes;
					}
				}
			}

			aBaseSchicht.Bis = aAddSchicht.Bis;
			// Orte is combined with +=, while Notizen is replaced by the added shift's value.
			aBaseSchicht.Orte += aAddSchicht.Orte;
			aBaseSchicht.Notizen = aAddSchicht.Notizen;
			aBaseSchicht.Updated = DateTime.Now;

			// Zeiten übernehmen
			foreach (ZeSchichtZeit zeit in aAddSchicht.Zeiten)
			{
				aBaseSchicht.AddZeit(zeit.Typ, zeit.Von, zeit.Bis);
			}

			// Zeitgruppen zusammenführen
			foreach (ZeSchichtZgrp src in aAddSchicht.Zeitgruppen)
			{
				// An existing group keeps its Von, takes the added Bis when set, and sums Dauer. A
				// missing group comes from GetZeitgruppe and also takes the added Von.
				ISchichtZgrp zgrp = aBaseSchicht.Zeitgruppen.Where(e => e.ZgrpId == src.ZgrpId).FirstOrDefault();
				if (zgrp == null)
				{
					zgrp = aBaseSchicht.GetZeitgruppe(src.ZgrpId, true);
					if (src.Von.HasValue && zgrp != null)
					{
						zgrp.Von = src.Von;
					}
				}
				if (zgrp != null)
				{
					if (src.Bis.HasValue)
					{
						zgrp.Bis = src.Bis;
					}
					zgrp.Dauer += src.Dauer;
				}
			}

			// Länder zusammenführen
			int start = 0;
			// When the country at the joint is the same, the base's last segment is stretched to
			// the added first segment's end, and that first segment is skipped.
			if (aBaseSchicht.Laender.Count > 0 && aAddSchicht.Laender.Count > 0 && aBaseSchicht.Laender.Last().IsoCode == aAddSchicht.Laender.First().IsoCode)
			{
				aBaseSchicht.Laender.Last().Bis = aAddSchicht.Laender.First().Bis;
				aBaseSchicht.Laender.Last().Dauer = (int)(aBaseSchicht.Laender.Last().Bis - aBaseSchicht.Laender.Last().Von).TotalMinutes;
				start = 1;
			}
			for (int i = start; i < aAddSchicht.Laender.Count; i++)
			{
				aBaseSchicht.Laender.Add(aAddSchicht.Laender.ElementAt(i));
			}
		}

		public async Task<IConfigProfile> GetConfigProfile(ZeitDbContext context, int aFahrerID)
		{
			// An unknown driver id yields the default profile.
			Fahrer? fahrer = await context.Fahrer.AsNoTracking().Where(e => e.Id == aFahrerID).FirstOrDefaultAsync();

			if (fahrer != null)
			{
				Mandant mandant = await context.Mandant.AsNoTracking().Where(e => e.Id == fahrer.MandantId).FirstOrDefaultAsync();
				return await GetConfigProfile( context, fahrer, mandant);
			}
			else
			{
				return CalculationProfileFactory.CreateDefaultProfile();
			}
		}

		public async Task<IConfigProfile> GetConfigProfile(ZeitDbContext context, Fahrer aFahrer, Mandant aMandant)
		{
			// Natcodes holen
			if (_natcodes.Count == 0)
			{
				// Loaded once per instance. If the table is empty it is queried again on every
				// call.
				_natcodes = await context.Natcode.AsNoTracking().ToListAsync();
			}

			IConfigProfile? retValue = null;
			int? profile_id = aFahrer.ZeConfigProfileId;
			// The driver's own profile takes precedence over the Mandant's.
			if (profile_id.HasValue == false && aMandant != null)
			{
				profile_id = aMandant?.ZeConfigProfileId;
			}

			if (profile_id.HasValue)
			{
				try
				{
					// Loads the top-level rules (ParentId null) with two nested levels below them,
					// plus the Diaeten.
					retValue = await context.ZeConfigProfile.AsNoTracking()
						.Where(e => e.Id == profile_id)
						.Include(e => e.Regeln.Where(e => e.ParentId == null)).ThenInclude(c1 => c1.Regeln).ThenInclude(c2 => c2.Regeln)
						.Include(e => e.Diaeten)
						.AsSplitQuery()
						.FirstOrDefaultAsync();
				}
				catch (Exception aErr)
				{
					// A failed load is logged and falls through to the default profile.
					_logging.WriteLog("Error", "ZeitDbManager.GetConfigProfile", aErr.Message, LogLevels.ERROR);
				}

				if (retValue != null)
				{
					// The ISO code comes from the Mandant's land, or land 1 without a Mandant.
					retValue.IsoCode = NatcodeToIsoCode(aMandant?.LandID ?? 1);
				}
			}
			if (retValue == null)
			{
				retValue = CalculationProfileFactory.CreateDefaultProfile();
			}
			return retValue;
		}

		/// <summary>
		/// Saves aSchicht inside a snapshot transaction. It tries up to three times while
		/// DbUpdateConcurrencyException occurs; other exceptions leave the method. It returns the
		/// stored shift read back untracked, or null when no id was obtained.
		/// </summary>
		public async Task<ZeSchicht> SetSchicht(ZeitDbContext context, ZeSchicht aSchicht, int? aFahrerID)
		{
			int tries = 0;
			const int maxTries = 3;

			var dbSchichtID = 0;
			ZeSchicht? retValue = null;
			while (dbSchichtID == 0 && tries < maxTries)
			{
				tries++;
				using (var transaction = await context.Database.BeginTransactionAsync(IsolationLevel.Snapshot))
				{
					try
					{
						bool isnew = false;
						ZeSchicht? schichtInDb = null;

						if (aSchicht.Id > 0)
						{
							schichtInDb = await context.ZeSchicht
								.Where(e => e.Id == aSchicht.Id)
								.Include(e => e.Zeitgruppen.Where(z => z.Deleted == null))
								.Include(e => e.Zulagen.Where(z => z.Deleted == null))
								.Include(e => e.Zeiten.Where(z => z.Deleted == null))
								.Include(e => e.Laender.Where(z => z.Deleted == null))
								.Include(e => e.Fahrzeuge.Where(z => z.Deleted == null))
								.AsSplitQuery()
								.FirstOrDefaultAsync();
						}
						if (schichtInDb == null)
						{
							schichtInDb = new ZeSchicht();
							if (aFahrerID.HasValue)
							{
								schichtInDb.FahrerId = aFahrerID.Value;
							}
							isnew = true;
						}
						else
						{
							// Existing rows get RowVersion raised by one before the incoming
							// values are copied.
							schichtInDb.RowVersion++;
						}
						schichtInDb.FromSource(aSchicht);
						if (aFahrerID.HasValue)
						{
							schichtInDb.EditFahrerId = aFahrerID;
						}

						// Child rows with negative ids are reset to 0, the default key value, so
						// EF treats them as new rows. The same is done for each collection below.
						foreach (var x in schichtInDb.Zeiten)
						{
							if (x.Id < 0)
							{
								x.Id = 0;
							}
						}
						foreach (var x in schichtInDb.Zeitgruppen)
						{
							if (x.Id < 0)
							{
								x.Id = 0;
							}
						}
						foreach (var x in schichtInDb.Zulagen)
						{
							if (x.Id < 0)
							{
								x.Id = 0;
							}
						}
						foreach (var x in schichtInDb.Laender)
						{
							if (x.Id < 0)
							{
								x.Id = 0;
							}
						}
						foreach (var x in schichtInDb.Fahrzeuge)
						{
							if (x.Id < 0)
							{
								x.Id = 0;
							}
						}

						if (isnew == true)
						{
							await context.ZeSchicht.AddAsync(schichtInDb);
						}

						await context.SaveChangesAsync();

						// Runs after the first save, so a new shift already has its Id for the
						// attachment lookup. It runs inside the same transaction.
						await ClearAttachments(context, schichtInDb);

						await transaction.CommitAsync();
						dbSchichtID = schichtInDb.Id;
						schichtInDb = null;
					}
					catch (DbUpdateConcurrencyException ex)
					{
						await transaction.RollbackAsync();

						// After the third conflict an existing shift's id is used as the result,
						// so the row as stored in the database is returned. A new shift stays at 0
						// and yields null.
						if (tries < maxTries)
						{
							_logging.WriteLog("Warning", "ZeitDbManager.SetSchicht", $"Update conflict -> retrie", LogLevels.StatusMsg1);
						}
						else
						{
							_logging.WriteLog("Warning", "ZeitDbManager.SetSchicht", $"Update conflict -> skip", LogLevels.StatusMsg1);
							if (aSchicht.Id > 0)
							{
								dbSchichtID = aSchicht.Id;
							}
						}

						// 1. Concurrency-Konflikte lösen
						foreach (var entry in ex.Entries)
						{
							if (entry.Entity is ZeSchicht)
							{
								// Strategie: Aktuellste aus DB lesen und mit unseren Daten zu mergen
								var databaseValues = await entry.GetDatabaseValuesAsync();
								// Resets the original values to the current database row, so the
								// next try compares against it. A random delay of 10 to 49 ms
								// follows.
								entry.OriginalValues.SetValues(databaseValues);
							}
						}

						// Bei komplexen Szenarien kann auch Task.Delay() zwischen Versuchen helfen
						await Task.Delay(Random.Shared.Next(10, 50));
					}
				}
			}

			if (dbSchichtID > 0)
			{
				// Read without tracking and with only non-deleted children.
				retValue = await context.ZeSchicht
								.AsNoTracking()
								.Where(e => e.Id == dbSchichtID)
								.Include(e => e.Zeitgruppen.Where(z => z.Deleted == null))
								.Include(e => e.Zulagen.Where(z => z.Deleted == null))
								.Include(e => e.Zeiten.Where(z => z.Deleted == null))
								.Include(e => e.Laender.Where(z => z.Deleted == null))
								.Include(e => e.Fahrzeuge.Where(z => z.Deleted == null))
								.FirstOrDefaultAsync();
			}

			return retValue;
		}

		/// <summary>
		/// For each allowance marked Deleted, removes its attachment assignment, the Attachment row
		/// and the file on disk. All of these changes are saved with one SaveChanges at the end.
		/// </summary>
		private async Task ClearAttachments(ZeitDbContext context, ZeSchicht aSchicht)
		{
			// Attachments prüfen
			foreach (ZeSchichtZulage zulage in aSchicht.Zulagen)
			{
				if (zulage.Deleted != null)
				{
					// Erst Attachment-Zuordnung prüfen
					ZeSchichtAttachment? assignment = await context.ZeSchichtAttachment.Where(e => e.ZeSchichtId == aSchicht.Id && e.ZulageId == zulage.ZulageId).FirstOrDefaultAsync();
					if (assignment != null)
					{
						// ev. vorhandenes Attachment in der DB  
						Attachment? attachment = await context.Attachment.Where(e => e.Id == assignment.AttachmentId).FirstOrDefaultAsync();
						if (attachment != null)
						{
							// physikalische Datei löschen
							try
							{
								// A failed file delete is only logged, and the database rows are
								// still removed.
								System.IO.File.Delete(attachment.Dateiname);
							}
							catch (Exception aErr)
							{
								_logging.WriteLog("Error", "ZeitDbManager.ClearAttachments", aErr.Message + Environment.NewLine + aErr.StackTrace, LogLevels.ERROR);
							}

							// DB-Eintrag löschen
							context.Attachment.Remove(attachment);
						}

						// Zuordnung löschen
						context.ZeSchichtAttachment.Remove(assignment);
					}
				}
			}
			await context.SaveChangesAsync();
		}
	}
}

#define ENABLE_TRIAL_FEATURES
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;	
using AngelXNA.UI;
using TBS.Properties;
using AngelXNA.Util;
using skullsoftheshogun.droid;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using Microsoft.Xna.Framework;

namespace TBS {
	public class OptionSelectorMapList : UIOptionSelectorBox {
		public struct MapData {
			public string m_mapFile;
			public string m_desc;
			public int m_imgIndex;

			public MapData(string fileName, string desc, int imgIndex) {
				m_mapFile = fileName;
				m_desc = desc;
				m_imgIndex = imgIndex;
			}
		}

		public static MapData[] s_2pMaps = {
			new MapData("MP2\\mp2beach_1",	AllResources.MAP_MP2_BEACH1,	0),

			new MapData("MP2\\mp2spring_1",	AllResources.MAP_MP2_SPRING1,	15),
			new MapData("MP2\\mp2spring_2",	AllResources.MAP_MP2_SPRING2,	20),
			new MapData("MP2\\mp2spring_3",	AllResources.MAP_MP2_SPRING3,	25),
			new MapData("MP2\\mp2spring_4",	AllResources.MAP_TITLE_SPRING4,	1),
			new MapData("MP2\\mp2spring_5",	AllResources.MAP_MP2_SPRING5,	10),

			new MapData("MP2\\mp2summer_1",	AllResources.MAP_MP2_SUMMER1,	16),
			new MapData("MP2\\mp2summer_2",	AllResources.MAP_MP2_SUMMER2,	21),
			new MapData("MP2\\mp2summer_3",	AllResources.MAP_MP2_SUMMER3,	26),
			new MapData("MP2\\mp2summer_5",	AllResources.MAP_MP2_SUMMER5,	11),

			new MapData("MP2\\mp2fall_2",	AllResources.MAP_MP2_FALL2,		17),
			new MapData("MP2\\mp2fall_3",	AllResources.MAP_MP2_FALL3,		22),
			new MapData("MP2\\mp2fall_4",	AllResources.MAP_MP2_FALL4,		27),
			new MapData("MP2\\mp2fall_5",	AllResources.MAP_MP2_FALL5,		3),

			new MapData("MP2\\mp2winter_1",	AllResources.MAP_MP2_WINTER1,	23),
			new MapData("MP2\\mp2winter_2",	AllResources.MAP_MP2_WINTER2,	28),
			new MapData("MP2\\mp2winter_5", AllResources.MAP_MP2_WINTER5,	18),

			new MapData("MP2\\mp2island_1",	AllResources.MAP_TITLE_ISLAND1,	4),
			new MapData("MP2\\mp2island_2",	AllResources.MAP_TITLE_ISLAND2,	9),
			new MapData("MP2\\mp2island_3",	AllResources.MAP_TITLE_ISLAND3,	29),
		};

		public static MapData[] s_3pMaps = {
			new MapData("MP3\\MP3Beach_1",	AllResources.MAP_MP3_BEACH1,	5),
			new MapData("MP3\\MP3spring_2",	AllResources.MAP_MP3_SPRING2,	20),
			new MapData("MP3\\MP3summer_1",	AllResources.MAP_MP3_SUMMER2,	24),
			new MapData("MP3\\MP3Summer_2",	AllResources.MAP_MP3_SUMMER1,	2),
			new MapData("MP3\\MP3fall_1",	AllResources.MAP_MP3_FALL1,		8),
			new MapData("MP3\\MP3fall_2",	AllResources.MAP_MP3_FALL2,		17),
			new MapData("MP3\\MP3Winter_1",	AllResources.MAP_MP3_WINTER1,	14),
			new MapData("MP3\\MP3island_2",	AllResources.MAP_TITLE_ISLAND2,	9),
		};

		public static MapData[] s_4pMaps = {
			new MapData("MP4\\MP4spring_1",	AllResources.MAP_MP4_SPRING1,	6),
			new MapData("MP4\\MP4summer_1",	AllResources.MAP_MP4_SUMMER1,	26),
			new MapData("MP4\\MP4summer_2",	AllResources.MAP_MP4_SUMMER2,	11),
			new MapData("MP4\\MP4fall_1",	AllResources.MAP_MP4_FALL2,		13),
			new MapData("MP4\\MP4fall_2",	AllResources.MAP_MP4_FALL1,		12),
			new MapData("MP4\\MP4winter_1",	AllResources.MAP_MP4_WINTER1,	19),
			new MapData("MP4\\MP4island_2",	AllResources.MAP_TITLE_ISLAND2,	9),
			new MapData("MP4\\MP4island_3",	AllResources.MAP_TITLE_ISLAND3,	29),
		};

		static void AddTestMaps(ref MapData[] src) {
			List<MapData> maps = src.ToList();

			MapData[] mapsToAdd = { 
				new MapData("test\\test1", "test1", -1), 
				new MapData("test\\test2", "test2", -1), 
			};

			maps.AddRange(mapsToAdd);			
			src = maps.ToArray();
		}

		// returns map name; if numArmies is more than 2, tries to return a name specific to that # of armies (if it exists)
		public static string GetRandomMap(int numArmies, string avoidMapName) {
			MapData[] mapArray = null;
			if (numArmies == 4) {
				mapArray = s_4pMaps;
			} else if (numArmies == 3) {
				mapArray = s_3pMaps;
			} else {
				mapArray = s_2pMaps;
			}

			int index = -1;
			bool bFound = false;
			if (!String.IsNullOrEmpty(avoidMapName)) {
				for (int i = 0; i < mapArray.Length; i++) {
					if (mapArray[i].m_mapFile == avoidMapName) {
						bFound = true;
						break;
					}
				}
			}

			if (bFound) {
				index = MathUtil.RandomInt(0, mapArray.Length - 1);
				if (mapArray[index].m_mapFile == avoidMapName) index++;
			} else index = MathUtil.RandomInt(0, mapArray.Length);
			return mapArray[index].m_mapFile;
		}

		static List<UILabel> s_labels2P;
		static List<UILabel> s_labels3P;
		static List<UILabel> s_labels4P;

		bool m_bJoinNetGame;
		bool m_bAllowSaves;
		int m_numArmies = -1;
		ISaveDevice m_saveDev;
		TBSGameManager.SaveGameData[] m_mp2SaveSlots;
		TBSGameManager.SaveGameData[] m_mp3SaveSlots;
		TBSGameManager.SaveGameData[] m_mp4SaveSlots;
		MapSelectImage m_mapImg;
		public MapSelectImage MapImage { get { return m_mapImg; } }

		public OptionSelectorMapList(bool bIsJoiningNetGame, bool bAllowSaves) {
			this.FontName = "ShowcardGothicUIBigger";

			SetArrowSprite("UI\\selector_arrow_left", 12);
			this.Text = AllResources.FE_MAPSELECT;
			this.SoundCue_Select = "2D_MenuHighlight";
			this.ScreenPosition = SettingsListBox.SCREENPOS;

			this.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			this.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

			m_bJoinNetGame = bIsJoiningNetGame;
			m_bAllowSaves = bAllowSaves;

			if (m_bJoinNetGame) AddOptionText(AllResources.FE_MAPSELECT_ANY);
			else AddOptionText(AllResources.FE_MAPSELECT_RANDOM);

			if (s_labels2P == null) {
				s_labels2P = new List<UILabel>(s_2pMaps.Length);
				CreateLabelList(s_labels2P, s_2pMaps);
			}
			if (s_labels3P == null) {
				s_labels3P = new List<UILabel>(s_3pMaps.Length);
				CreateLabelList(s_labels3P, s_3pMaps);
			}
			if (s_labels4P == null) {
				s_labels4P = new List<UILabel>(s_4pMaps.Length);
				CreateLabelList(s_labels4P, s_4pMaps);
			}

			m_mapImg = new MapSelectImage();
			m_mapImg.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
			AddChild(m_mapImg);

			if (MainActivity.HighRes)
				m_mapImg.ClientPosition = new Vector2(0, 100);
			else m_mapImg.ClientPosition = new Vector2(0, 60);
			m_mapImg.ScreenSize = new Vector2(252, 159);
		}

		void CreateLabelList(List<UILabel> labels, MapData[] maps) {
			for (int i = 0; i < maps.Length; i++) {
				UILabel lab = new UILabel();
				lab.FontName = "ShowcardGothicUIBigger";
				lab.AddText(maps[i].m_desc);
				labels.Add(lab);
			}			
		}

		public void SetNumArmies(int numArmies) {
			if (numArmies < 2 || numArmies > 4) return;

			int prevNumArmies = m_numArmies;
			int prevOptIndex = this.m_selOptIndex;

			m_numArmies = numArmies;
			while (m_options.Count > 1) {
				RemoveOption(1);
			}
			m_selOptIndex = -1;

			MapData[] mapArray = GetMapArray();
			List<UILabel> labels = GetMapLabelList();
			#if ENABLE_TRIAL_FEATURES
			if (World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode) {
				AddOptionWidget(labels[0]);
				SelectedOption = 1;
			} else			{
			#endif
				AddOptionWidgets(labels);

				if (m_bAllowSaves) {
					TBSGameManager.SaveGameData[] saveSlots = GetSaveSlots(m_numArmies);
					if (saveSlots == null) {
						LoadSavesSlots(m_numArmies);
						saveSlots = GetSaveSlots(m_numArmies);
					}

					if (saveSlots != null) {
						for (int i = 0; i < saveSlots.Length; i++) {
							if (saveSlots[i].m_bValid) {
								if (i == 0) AddOptionText(AllResources.DLG_MATCH_AUTOSAVEDESC);
								else AddOptionText(AllResources.DLG_MATCH_SAVEDESC + " " + i + " - " + saveSlots[i].m_desc);
							}
						}
					}
				}
			#if ENABLE_TRIAL_FEATURES
			}
			#endif

			if (m_numArmies == prevNumArmies && prevOptIndex >= 1 && prevOptIndex <= mapArray.Length)
				SelectedOption = prevOptIndex;
		}

		MapData[] GetMapArray() {
			MapData[] mapArray = null;
			if (m_numArmies == 2) {
				mapArray = s_2pMaps;
			} else if (m_numArmies == 3) {
				mapArray = s_3pMaps;
			} else if (m_numArmies == 4) {
				mapArray = s_4pMaps;
			}
			return mapArray;
		}

		List<UILabel> GetMapLabelList() {
			List<UILabel> labels = null;
			if (m_numArmies == 2) {
				labels = s_labels2P;
			} else if (m_numArmies == 3) {
				labels = s_labels3P;
			} else if (m_numArmies == 4) {
				labels = s_labels4P;
			}
			return labels;
		}

		// auto-save selected
		public bool GetIsAutoSave() {
			if (!m_bAllowSaves) return false;

			MapData[] mapArray = GetMapArray();
			if (mapArray == null) return false;

			int selIndex = m_selOptIndex;
			if (m_bJoinNetGame || this.m_selOptIndex != 0) {
				if (selIndex - 1 == mapArray.Length) return true;
			}
			return false;
		}

		// save game selected
		public bool GetIsSaveGame() {
			if (!m_bAllowSaves) return false;

			MapData[] mapArray = GetMapArray();
			if (mapArray == null) return false;

			int selIndex = m_selOptIndex;
			if (m_bJoinNetGame || this.m_selOptIndex != 0) {
				if (selIndex - 1 >= mapArray.Length) return true;
			}
			return false;
		}

		public bool IsRandomMap {
			get { return (!m_bJoinNetGame) && (m_selOptIndex == 0); }			
		}

		public string GetMapName() {
			MapData[] mapArray = GetMapArray();
			if (mapArray == null) return "";

			int selIndex = m_selOptIndex;
			if (!m_bJoinNetGame && this.m_selOptIndex == 0) {
				selIndex = MathUtil.RandomInt(0, mapArray.Length);	// random
				return mapArray[selIndex].m_mapFile;
			}
			selIndex--;
			if (selIndex >= mapArray.Length) {
				int saveIndex = selIndex - mapArray.Length;

				TBSGameManager.SaveGameData[] saveSlots = GetSaveSlots(m_numArmies);
				if (saveSlots != null) {
					for (int i = 0; i < saveSlots.Length; i++) {
						if (saveSlots[i].m_bValid) {
							if (saveIndex == 0) return saveSlots[i].m_map;
							saveIndex--;
						}
					}
				}
			} else if (selIndex >= 0) {
				return mapArray[selIndex].m_mapFile;
			}
			return "";
		}

		TBSGameManager.SaveGameData[] GetSaveSlots(int numArmies) {
			if (numArmies == 4) {
				return m_mp4SaveSlots;
			} else if (numArmies == 3) {
				return m_mp3SaveSlots;
			} else 
				return m_mp2SaveSlots;
		}

		void LoadSavesSlots(int numArmies) {
			if (numArmies == 4) {
				if (m_mp4SaveSlots == null) m_mp4SaveSlots = ((TBSGameManager)World.Instance.GameManager).GetSaveGameData(false, 4);
			} else if (numArmies == 3) {
				if (m_mp3SaveSlots == null) m_mp3SaveSlots = ((TBSGameManager)World.Instance.GameManager).GetSaveGameData(false, 3);
			} else {
				if (m_mp2SaveSlots == null) m_mp2SaveSlots = ((TBSGameManager)World.Instance.GameManager).GetSaveGameData(false, 2);
			}
		}

		public override void AddedToWorld() {
			base.AddedToWorld();
			SelectMapImage(null, null);
			this.OnSelected += new UICancelEventHandler(SelectMapImage);

			m_saveDev = TBSGameManager.GetSaveDevice();
			if (m_saveDev is SaveDevice) ((SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
			else m_saveDev = null;
			LoadSavesSlots(m_numArmies);
		}

		public override void RemovedFromWorld() {
			base.RemovedFromWorld();
			this.OnSelected -= new UICancelEventHandler(SelectMapImage);
			m_mp2SaveSlots = null;
			m_mp3SaveSlots = null;
			m_mp4SaveSlots = null;
			if (m_saveDev is SaveDevice) ((SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
			m_saveDev = null;
		}

		void OnSaveDeviceDisconnected(object sender, EventArgs e) {
			m_saveDev = null;
			m_mp2SaveSlots = null;
			m_mp3SaveSlots = null;
			m_mp4SaveSlots = null;
			SetNumArmies(m_numArmies);
		}

		public static string GetMapNameFromHash(int hash, int numArmies) {
			for (int i = 0; i < s_2pMaps.Length; i++) {
				if (hash == s_2pMaps[i].m_mapFile.GetHashCode()) {
					return s_2pMaps[i].m_mapFile;
				}
			}

			for (int i = 0; i < s_3pMaps.Length; i++) {
				if (hash == s_3pMaps[i].m_mapFile.GetHashCode()) {
					return s_3pMaps[i].m_mapFile;
				}
			}

			for (int i = 0; i < s_4pMaps.Length; i++) {
				if (hash == s_4pMaps[i].m_mapFile.GetHashCode()) {
					return s_4pMaps[i].m_mapFile;
				}
			}

			if (numArmies >= 4) {
				return s_4pMaps[0].m_mapFile;
			} else if (numArmies == 3) {
				return s_3pMaps[0].m_mapFile;
			} else
				return s_2pMaps[0].m_mapFile;
		}

		public void SelectMapNameFromHash(int hash, int numArmies) {
			int selOpt = 0;
			if (numArmies == 4) {
				for (int i = 0; i < s_4pMaps.Length; i++) {
					if (hash == s_4pMaps[i].m_mapFile.GetHashCode()) {
						selOpt = i;
						break;
					}
				}
			} else if (numArmies == 3) {
				for (int i = 0; i < s_3pMaps.Length; i++) {
					if (hash == s_3pMaps[i].m_mapFile.GetHashCode()) {
						selOpt = i;
						break;
					}
				}
			} else {
				for (int i = 0; i < s_2pMaps.Length; i++) {
					if (hash == s_2pMaps[i].m_mapFile.GetHashCode()) {
						selOpt = i;
						break;
					}
				}
			}
			
			if (selOpt >= 0 && selOpt < m_options.Count - 1) {
				SelectedOption = selOpt + 1;
			}

		}

		void SelectMapImage(object sender, UICancelEventArgs e) {
			MapData[] mapArray = GetMapArray();
			if (mapArray == null || SelectedOption <= 0 || SelectedOption > mapArray.Length) {
				m_mapImg.MapIndex = -1;
			} else {
				m_mapImg.MapIndex = mapArray[SelectedOption - 1].m_imgIndex;
			}
		}
	}
}

/*
 * Looks up a localized display name for a scenario key in a fixed table of 31 languages. Each
 * language has the same six keys: Common, Gaming, Media, Creative, Meeting and Learning. These
 * match the names of the SmartScenario members. An unknown language falls back to English, and an
 * unknown key gives an empty string.
 */
using System.Collections.Generic;

namespace BrivoRix.Common
{
    /// <summary>
    /// Stateless lookup class. All data lives in the Resources property below.
    /// </summary>
    public class ToastResource
    {
        /// <summary>
        /// Two-step resolution: choose the language table, then the key within it. Worked examples:
        /// ("Media", "de") gives "Entertainment"; ("Gaming", "xx") falls back to "en" and gives
        /// "Gaming"; ("Focus", "fr") gives an empty string because no table has that key.
        /// </summary>
        public static string GetResource(string key,  string lang)
        {
            // Matching is exact and case-sensitive, because the dictionary uses the default string
            // comparer. "pt-br" and "zh-hans" match, but "pt-BR", "zh-CN" or "en-US" fall back to
            // English. No prefix trimming is done, so "pt-pt" also falls back to "en" rather than
            // "pt". A null lang throws ArgumentNullException from ContainsKey.
            var language = Resources.ContainsKey(lang) ? lang : "en";
            // Indexing is safe after the line above, because language is either a present key or
            // "en", which exists.
            if (!Resources[language].TryGetValue(key, out string message))
            {
                // An empty string, not null, signals a missing key, so callers that substitute it
                // into text get a blank rather than an exception.
                return string.Empty;
            }
            return message;
        }
        /// <summary>
        /// An expression-bodied property, so every access builds a new set of dictionaries.
        /// GetResource reads it twice per call, so the whole table is constructed twice per lookup.
        /// Callers cannot modify a shared copy, and edits to the returned dictionaries do not
        /// persist. Language keys are lower-case tags: en, ar, cs, da, de, el, es, fi, fr, he, hr,
        /// hu, id, it, ja, ko, nb, nl, pl, pt-br, pt, ro, ru, sk, sl, sr, sv, tr, uk, zh-hans and
        /// zh-hant. When adding a language or scenario, every table must get all six keys, or
        /// lookups for the missing key return an empty string for that language only.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> Resources => new Dictionary<string, Dictionary<string, string>>()
        {
            {
                "en",
                new Dictionary<string, string>()
                {
                    { "Common", "Working" },
                    { "Gaming", "Gaming" },
                    { "Media", "Entertainment" },
                    { "Creative", "Creating" },
                    { "Meeting", "Meeting" },
                    { "Learning", "Learning" }
                }
            },
            {
                "ar",
                new Dictionary<string, string>()
                {
                    { "Common", "العمل" },
                    { "Gaming", "الألعاب" },
                    { "Media", "الترفيه" },
                    { "Creative", "الإنشاء" },
                    { "Meeting", "الاجتماع" },
                    { "Learning", "التعلُّم" }
                }
            },
            {
                "cs",
                new Dictionary<string, string>()
                {
                    { "Common", "Práce" },
                    { "Gaming", "Hry" },
                    { "Media", "Zábava" },
                    { "Creative", "Tvoření" },
                    { "Meeting", "Schůzka" },
                    { "Learning", "Učení" }
                }
            },
            {
                "da",
                new Dictionary<string, string>()
                {
                    { "Common", "Arbejde" },
                    { "Gaming", "Spil" },
                    { "Media", "Underholdning" },
                    { "Creative", "Kreativt" },
                    { "Meeting", "Møde" },
                    { "Learning", "Læring" }
                }
            },
            {
                "de",
                new Dictionary<string, string>()
                {
                    { "Common", "Arbeit" },
                    { "Gaming", "Gaming" },
                    { "Media", "Entertainment" },
                    { "Creative", "Kreativ" },
                    { "Meeting", "Konferenz" },
                    { "Learning", "Lernen" }
                }
            },
            {
                "el",
                new Dictionary<string, string>()
                {
                    { "Common", "Εργασία" },
                    { "Gaming", "Παιχνίδια" },
                    { "Media", "Ψυχαγωγία" },
                    { "Creative", "Δημιουργία" },
                    { "Meeting", "Σύσκεψη" },
                    { "Learning", "Μάθηση" }
                }
            },
            {
                "es",
                new Dictionary<string, string>()
                {
                    { "Common", "Trabajo" },
                    { "Gaming", "Juegos" },
                    { "Media", "Entretenimiento" },
                    { "Creative", "Creación" },
                    { "Meeting", "Reunión" },
                    { "Learning", "Aprendizaje" }
                }
            },
            {
                "fi",
                new Dictionary<string, string>()
                {
                    { "Common", "Työskentely" },
                    { "Gaming", "Pelaaminen" },
                    { "Media", "Viihde" },
                    { "Creative", "Luonti" },
                    { "Meeting", "Kokous" },
                    { "Learning", "Opiskelu" }
                }
            },
            {
                "fr",
                new Dictionary<string, string>()
                {
                    { "Common", "Travail" },
                    { "Gaming", "Jeux" },
                    { "Media", "Divertissement" },
                    { "Creative", "Création" },
                    { "Meeting", "Réunion" },
                    { "Learning", "Apprentissage" }
                }
            },
            {
                "he",
                new Dictionary<string, string>()
                {
                    { "Common", "עבודה" },
                    { "Gaming", "משחקים" },
                    { "Media", "בידור" },
                    { "Creative", "יצירה" },
                    { "Meeting", "פגישה" },
                    { "Learning", "לימודים" }
                }
            },
            {
                "hr",
                new Dictionary<string, string>()
                {
                    { "Common", "U radu" },
                    { "Gaming", "Igranje" },
                    { "Media", "Zabava" },
                    { "Creative", "Stvaranje" },
                    { "Meeting", "Sastanak" },
                    { "Learning", "Učenje" }
                }
            },
            {
                "hu",
                new Dictionary<string, string>()
                {
                    { "Common", "Munka" },
                    { "Gaming", "Játék" },
                    { "Media", "Szórakozás" },
                    { "Creative", "Alkotás" },
                    { "Meeting", "Értekezlet" },
                    { "Learning", "Tanulás" }
                }
            },
            {
                "id",
                new Dictionary<string, string>()
                {
                    { "Common", "Bekerja" },
                    { "Gaming", "Bermain" },
                    { "Media", "Hiburan" },
                    { "Creative", "Berkreasi" },
                    { "Meeting", "Rapat" },
                    { "Learning", "Belajar" }
                }
            },
            {
                "it",
                new Dictionary<string, string>()
                {
                    { "Common", "Lavoro" },
                    { "Gaming", "Gioco" },
                    { "Media", "Intrattenimento" },
                    { "Creative", "Creazione" },
                    { "Meeting", "Riunione" },
                    { "Learning", "Formazione" }
                }
            },
            {
                "ja",
                new Dictionary<string, string>()
                {
                    { "Common", "作業中" },
                    { "Gaming", "ゲーム" },
                    { "Media", "エンターテイメント" },
                    { "Creative", "作成中" },
                    { "Meeting", "ミーティング" },
                    { "Learning", "学習" }
                }
            },
            {
                "ko",
                new Dictionary<string, string>()
                {
                    { "Common", "작업" },
                    { "Gaming", "게임" },
                    { "Media", "엔터테인먼트" },
                    { "Creative", "크리에이팅" },
                    { "Meeting", "회의" },
                    { "Learning", "학습" }
                }
            },
            {
                "nb",
                new Dictionary<string, string>()
                {
                    { "Common", "Arbeid" },
                    { "Gaming", "Spilling" },
                    { "Media", "Underholdning" },
                    { "Creative", "Oppretting" },
                    { "Meeting", "Møter" },
                    { "Learning", "Læring" }
                }
            },
            {
                "nl",
                new Dictionary<string, string>()
                {
                    { "Common", "Werken" },
                    { "Gaming", "Gamen" },
                    { "Media", "Ontspannen" },
                    { "Creative", "Creëren" },
                    { "Meeting", "Vergaderen" },
                    { "Learning", "Studeren" }
                }
            },
            {
                "pl",
                new Dictionary<string, string>()
                {
                    { "Common", "Praca" },
                    { "Gaming", "Gry" },
                    { "Media", "Rozrywka" },
                    { "Creative", "Tworzenie" },
                    { "Meeting", "Spotkania" },
                    { "Learning", "Nauka" }
                }
            },
            {
                "pt-br",
                new Dictionary<string, string>()
                {
                    { "Common", "Trabalhando" },
                    { "Gaming", "Jogos" },
                    { "Media", "Entretenimento" },
                    { "Creative", "Criando" },
                    { "Meeting", "Reunião" },
                    { "Learning", "Aprendizado" }
                }
            },
            {
                "pt",
                new Dictionary<string, string>()
                {
                    { "Common", "Trabalho" },
                    { "Gaming", "Jogos" },
                    { "Media", "Entretenimento" },
                    { "Creative", "Criação" },
                    { "Meeting", "Reunião" },
                    { "Learning", "Aprendizagem" }
                }
            },
            {
                "ro",
                new Dictionary<string, string>()
                {
                    { "Common", "Lucru" },
                    { "Gaming", "Jocuri" },
                    { "Media", "Divertisment" },
                    { "Creative", "Creare" },
                    { "Meeting", "Întâlnire" },
                    { "Learning", "Învățare" }
                }
            },
            {
                "ru",
                new Dictionary<string, string>()
                {
                    { "Common", "Работа" },
                    { "Gaming", "Игра" },
                    { "Media", "Развлечения" },
                    { "Creative", "Творчество" },
                    { "Meeting", "Собрание" },
                    { "Learning", "Обучение" }
                }
            },
            {
                "sk",
                new Dictionary<string, string>()
                {
                    { "Common", "Pracovný" },
                    { "Gaming", "Hranie hier" },
                    { "Media", "Zábava" },
                    { "Creative", "Vytváranie" },
                    { "Meeting", "Schôdza" },
                    { "Learning", "Učenie" }
                }
            },
            {
                "sl",
                new Dictionary<string, string>()
                {
                    { "Common", "Delo" },
                    { "Gaming", "Igranje iger" },
                    { "Media", "Zabava" },
                    { "Creative", "Ustvarjanje" },
                    { "Meeting", "Sestanek" },
                    { "Learning", "Učenje" }
                }
            },
            {
                "sr",
                new Dictionary<string, string>()
                {
                    { "Common", "Radni režim" },
                    { "Gaming", "Igranje igara" },
                    { "Media", "Zabava" },
                    { "Creative", "Kreiranje" },
                    { "Meeting", "Sastanak" },
                    { "Learning", "Učenje" }
                }
            },
            {
                "sv",
                new Dictionary<string, string>()
                {
                    { "Common", "Arbete" },
                    { "Gaming", "Spel" },
                    { "Media", "Underhållning" },
                    { "Creative", "Skapande" },
                    { "Meeting", "Möte" },
                    { "Learning", "Studier" }
                }
            },
            {
                "tr",
                new Dictionary<string, string>()
                {
                    { "Common", "İş" },
                    { "Gaming", "Oyun" },
                    { "Media", "Eğlence" },
                    { "Creative", "Oluşturma" },
                    { "Meeting", "Toplantı" },
                    { "Learning", "Öğrenme" }
                }
            },
            {
                "uk",
                new Dictionary<string, string>()
                {
                    { "Common", "Робота" },
                    { "Gaming", "Ігри" },
                    { "Media", "Розваги" },
                    { "Creative", "Творчість" },
                    { "Meeting", "Нарада" },
                    { "Learning", "Навчання" }
                }
            },
            {
                "zh-hans",
                new Dictionary<string, string>()
                {
                    { "Common", "工作" },
                    { "Gaming", "游戏" },
                    { "Media", "娱乐" },
                    { "Creative", "创作" },
                    { "Meeting", "会议" },
                    { "Learning", "学习" }
                }
            },
            {
                "zh-hant",
                new Dictionary<string, string>()
                {
                    { "Common", "工作" },
                    { "Gaming", "遊戲" },
                    { "Media", "娛樂" },
                    { "Creative", "創作" },
                    { "Meeting", "會議" },
                    { "Learning", "學習" }
                }
            },
        };
    }
}

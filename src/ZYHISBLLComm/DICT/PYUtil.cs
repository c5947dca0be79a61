/*
 * Turns text into an uppercase full pinyin string and a string of initials. The static constructor
 * splits the Syllables table into two parallel arrays of start codes and spellings. Spell encodes
 * one character as GB2312 and binary-searches its code among the starts. GetCodeByString joins the
 * spellings, and GetCodeByChar wraps that pair into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 拼音：GB2312 一级汉字按拼音排序，按各音节第一个字的区位码即可查出读音；二级汉字、符号不取码，字母数字原样
    /// </summary>
    public class PYUtil
    {
        /// <summary>
        /// 各音节第一个一级汉字的 GB2312 码（高字节×256+低字节）与音节
        /// </summary>
        private const string Syllables = ""
            + "45217a,45219ai,45232an,45241ang,45244ao,45253ba,45271bai,45279ban,45294bang,45306bao,45485bei,45500ben,"
            + "45504beng,45510bi,45534bian,45546biao,45550bie,45554bin,45560bing,45731bo,45750bu,45761ca,45762cai,45773can,"
            + "45780cang,45785cao,45790ce,45795ceng,45797cha,45808chai,45811chan,45821chang,45996chao,46005che,46011chen,"
            + "46021cheng,46036chi,46052chong,46057chou,46069chu,46247chuai,46248chuan,46255chuang,46261chui,46266chun,"
            + "46273chuo,46275ci,46287cong,46293cou,46294cu,46298cuan,46301cui,46309cun,46312cuo,46318da,46324dai,46498dan,"
            + "46513dang,46518dao,46530de,46533deng,46540di,46559dian,46575diao,46584die,46753ding,46762diu,46763dong,"
            + "46773dou,46781du,46795duan,46801dui,46805dun,46814duo,46826e,46839en,46840er,47010fa,47018fan,47035fang,"
            + "47046fei,47058fen,47073feng,47088fo,47089fou,47090fu,47297ga,47299gai,47305gan,47316gang,47325gao,47335ge,"
            + "47352gei,47353gen,47355geng,47524gong,47539gou,47548gu,47566gua,47572guai,47575guan,47586guang,47589gui,"
            + "47605gun,47608guo,47614ha,47777hai,47784han,47803hang,47806hao,47815he,47833hei,47835hen,47839heng,47844hong,"
            + "47853hou,47860hu,48040hua,48049huai,48054huan,48068huang,48082hui,48103hun,48109huo,48119ji,48334jia,"
            + "48351jian,48553jiang,48566jiao,48594jie,48621jin,48803jing,48828jiong,48830jiu,48847ju,48872juan,48879jue,"
            + "48889jun,49062ka,49066kai,49071kan,49077kang,49084kao,49088ke,49103ken,49107keng,49109kong,49113kou,49117ku,"
            + "49124kua,49129kuai,49133kuan,49135kuang,49143kui,49316kun,49320kuo,49324la,49331lai,49334lan,49349lang,"
            + "49356lao,49365le,49367lei,49378leng,49381li,49577lia,49578lian,49592liang,49603liao,49616lie,49621lin,"
            + "49633ling,49647liu,49658long,49829lou,49835lu,49869luan,49875lue,49877lun,49884luo,49896ma,49905mai,49911man,"
            + "50082mang,50088mao,50100me,50101mei,50117men,50120meng,50128mi,50142mian,50151miao,50159mie,50161min,"
            + "50167ming,50173miu,50174mo,50353mou,50356mu,50371na,50378nai,50383nan,50386nang,50387nao,50392ne,50393nei,"
            + "50395nen,50396neng,50397ni,50408nian,50415niang,50417niao,50419nie,50426nin,50427ning,50595niu,50599nong,"
            + "50603nu,50607nuan,50608nue,50610nuo,50614o,50615ou,50622pa,50628pai,50634pan,50642pang,50647pao,50654pei,"
            + "50663pen,50665peng,50679pi,50858pian,50862piao,50866pie,50868pin,50873ping,50882po,50891pu,50906qi,50942qia,"
            + "51107qian,51129qiang,51137qiao,51152qie,51157qin,51168qing,51181qiong,51183qiu,51191qu,51366quan,51377que,"
            + "51385qun,51387ran,51391rang,51396rao,51399re,51401ren,51411reng,51413ri,51414rong,51424rou,51427ru,51437ruan,"
            + "51439rui,51442run,51444ruo,51446sa,51449sai,51453san,51619sang,51622sao,51626se,51629sen,51630seng,51631sha,"
            + "51640shai,51642shan,51658shang,51666shao,51677she,51689shen,51705sheng,51878shi,51925shou,51935shu,52130shua,"
            + "52132shuai,52136shuan,52138shuang,52141shui,52145shun,52149shuo,52153si,52169song,52177sou,52181su,52193suan,"
            + "52196sui,52207sun,52210suo,52218ta,52389tai,52398tan,52416tang,52429tao,52440te,52441teng,52445ti,52460tian,"
            + "52468tiao,52473tie,52476ting,52648tong,52661tou,52665tu,52676tuan,52678tui,52684tun,52687tuo,52698wa,52705wai,"
            + "52707wan,52724wang,52734wei,52929wen,52939weng,52942wo,52951wu,52980xi,53177xia,53190xian,53216xiang,"
            + "53236xiao,53416xie,53437xin,53447xing,53462xiong,53469xiu,53478xu,53497xuan,53669xue,53675xun,53689ya,"
            + "53705yan,53738yang,53755yao,53932ye,53947yi,54000yin,54178ying,54196yo,54197yong,54212you,54232yu,54439yuan,"
            + "54459yue,54469yun,54481za,54484zai,54491zan,54495zang,54498zao,54512ze,54516zei,54517zen,54518zeng,54522zha,"
            + "54698zhai,54704zhan,54721zhang,54736zhao,54746zhe,54756zhen,54772zheng,54949zhi,54992zhong,55003zhou,55017zhu,"
            + "55205zhua,55207zhuai,55208zhuan,55214zhuang,55221zhui,55227zhun,55229zhuo,55240zi,55255zong,55262zou,55266zu,"
            + "55274zuan,55276zui,55280zun,55282zuo";

        /// <summary>
        /// Start codes in table order; BinarySearch needs them ascending, so Syllables must stay
        /// sorted by code.
        /// </summary>
        private static readonly int[] starts;
        /// <summary>
        /// Uppercase spellings; the entry at index i belongs to the code at starts[i].
        /// </summary>
        private static readonly string[] spells;
        private static readonly Encoding gb2312 = Encoding.GetEncoding("gb2312");

        static PYUtil()
        {
            // An entry with no leading digits makes int.Parse throw here, which fails type
            // initialization and every later use of the class.
            string[] items = Syllables.Split(',');
            // The leading digits of each entry are parsed as its start code.
            starts = items.Select(i => int.Parse(new string(i.TakeWhile(char.IsDigit).ToArray()))).ToArray();
            // Whatever follows the digits becomes the spelling, uppercased.
            spells = items.Select(i => new string(i.SkipWhile(char.IsDigit).ToArray()).ToUpperInvariant()).ToArray();
        }

        /// <summary>
        /// [0] 全拼，[1] 拼音首字母；均为大写
        /// </summary>
        public static string[] GetCodeByString(string text)
        {
            StringBuilder full = new StringBuilder();
            StringBuilder first = new StringBuilder();
            // Null text is treated as empty, giving two empty strings.
            foreach (char c in text ?? "")
            {
                string spell = Spell(c);
                // Characters with no spelling are dropped from both outputs, so the initials can
                // be shorter than the text.
                if (spell != "")
                {
                    full.Append(spell);
                    // A syllable such as ZHANG adds ZHANG to the full string and Z to the
                    // initials; a letter or digit adds itself to both.
                    first.Append(spell[0]);
                }
            }
            return new[] { full.ToString(), first.ToString() };
        }

        /// <summary>
        /// 全拼（键）与拼音首字母（值）一对；均为大写
        /// </summary>
        public static IDictionary<string, string> GetCodeByChar(string text)
        {
            string[] codes = GetCodeByString(text);
            // The single entry is keyed by the full spelling, with the initials as its value.
            return new Dictionary<string, string> { { codes[0], codes[1] } };
        }

        private static string Spell(char c)
        {
            // ASCII letters and digits are kept uppercased, and any other ASCII character yields
            // "".
            if (c < 128)
            {
                return char.IsLetterOrDigit(c) ? char.ToUpperInvariant(c).ToString() : "";
            }
            byte[] bytes = gb2312.GetBytes(c.ToString());
            // Anything that does not encode to exactly two bytes yields "".
            if (bytes.Length != 2)
            {
                return "";
            }
            // The high byte times 256 plus the low byte gives the same form as the table's codes.
            int code = bytes[0] * 256 + bytes[1];
            // Codes below the first start or above 0xD7F9 yield "".
            if (code < starts[0] || code > 0xD7F9)
            {
                return "";
            }
            int index = Array.BinarySearch(starts, code);
            // An exact hit uses its own index. Otherwise ~index is the next larger start, and one
            // less picks the syllable whose range holds the code. For example, with starts 10, 20
            // and 30, code 25 returns ~2, so index 1 (start 20) is chosen.
            return spells[index >= 0 ? index : ~index - 1];
        }
    }
}

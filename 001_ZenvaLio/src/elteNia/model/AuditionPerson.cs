/*
 * Holds one speaker entry: a name, a remark, an online flag and the list of web audio samples. The
 * constructor sets the first three values it receives; isOnline starts false until set.
 */
using System.Collections.Generic;

namespace elteNia.model
{
    public class AuditionPerson
    {
        public AuditionPerson(string name, string remark, List<AudioOnWeb> li)
        {
            this.name = name;
            this.remark = remark;
            // The list is stored as given, so later changes to the caller's list show up here.
            this.works = li;
        }
        private string _name;
        private string _remark;
        private bool _isOnline;
        private List<AudioOnWeb> _works;
        //发音人
        public string name { get => _name; set => _name = value; }
        //备注
        public string remark { get => _remark; set => _remark = value; }
        //是否在线
        public bool isOnline { get => _isOnline; set => _isOnline = value; }

        public List<AudioOnWeb> works { get => _works; set => _works = value; }
    }
}

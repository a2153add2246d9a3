using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizyczna2", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizyczna2 {

        [XmlElement("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznej1 OsobaNiefizyczna { get; set; }

        [XmlElement("AdresSiedziby")]
        public TOsobaNiefizyczna2AdresSiedziby AdresSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizyczna2AdresSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizyczna2AdresSiedziby : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizyczna4", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizyczna4 {

        [XmlElement("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznej2 OsobaFizyczna { get; set; }

        [XmlElement("AdresZamieszkania")]
        public TOsobaFizyczna4AdresZamieszkania AdresZamieszkania { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizyczna4AdresZamieszkania", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizyczna4AdresZamieszkania : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolny", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolny : TPodmiotDowolnyBezAdresu {

        [XmlElement("AdresZamieszkaniaSiedziby")]
        public TPodmiotDowolnyAdresZamieszkaniaSiedziby AdresZamieszkaniaSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolnyAdresZamieszkaniaSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolnyAdresZamieszkaniaSiedziby : TAdres {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizycznaPelna", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizycznaPelna {

        [XmlElement("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznejPelny OsobaFizyczna { get; set; }

        [XmlElement("AdresZamieszkania")]
        public TOsobaFizycznaPelnaAdresZamieszkania AdresZamieszkania { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizycznaPelnaAdresZamieszkania", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizycznaPelnaAdresZamieszkania : TAdres {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizycznaPelna1", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizycznaPelna1 {

        [XmlElement("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznejPelny OsobaFizyczna { get; set; }

        [XmlElement("AdresZamieszkania")]
        public TOsobaFizycznaPelna1AdresZamieszkania AdresZamieszkania { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaFizycznaPelna1AdresZamieszkania", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaFizycznaPelna1AdresZamieszkania : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolny1", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolny1 : TPodmiotDowolnyBezAdresu {

        [XmlElement("AdresZamieszkaniaSiedziby")]
        public TPodmiotDowolny1AdresZamieszkaniaSiedziby AdresZamieszkaniaSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolny1AdresZamieszkaniaSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolny1AdresZamieszkaniaSiedziby : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolny2", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolny2 : TPodmiotDowolnyBezAdresu3 {

        [XmlElement("AdresZamieszkaniaSiedziby")]
        public TPodmiotDowolny2AdresZamieszkaniaSiedziby AdresZamieszkaniaSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolny2AdresZamieszkaniaSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolny2AdresZamieszkaniaSiedziby : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizycznaPelna", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizycznaPelna {

        [XmlElement("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznejPelny OsobaNiefizyczna { get; set; }

        [XmlElement("AdresSiedziby")]
        public TOsobaNiefizycznaPelnaAdresSiedziby AdresSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizycznaPelnaAdresSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizycznaPelnaAdresSiedziby : TAdres {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolnyPelny", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolnyPelny {

        [XmlElement("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznejPelny OsobaFizyczna { get; set; }

        [XmlElement("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznejPelny OsobaNiefizyczna { get; set; }

        [XmlElement("AdresZamieszkaniaSiedziby")]
        public TPodmiotDowolnyPelnyAdresZamieszkaniaSiedziby AdresZamieszkaniaSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolnyPelnyAdresZamieszkaniaSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolnyPelnyAdresZamieszkaniaSiedziby : TAdres {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolnyPelny1", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolnyPelny1 {

        [XmlElement("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznejPelny OsobaFizyczna { get; set; }

        [XmlElement("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznejPelny OsobaNiefizyczna { get; set; }

        [XmlElement("AdresZamieszkaniaSiedziby")]
        public TPodmiotDowolnyPelny1AdresZamieszkaniaSiedziby AdresZamieszkaniaSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TPodmiotDowolnyPelny1AdresZamieszkaniaSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TPodmiotDowolnyPelny1AdresZamieszkaniaSiedziby : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizycznaPelna1", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizycznaPelna1 {

        [XmlElement("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznejPelny OsobaNiefizyczna { get; set; }

        [XmlElement("AdresSiedziby")]
        public TOsobaNiefizycznaPelna1AdresSiedziby AdresSiedziby { get; set; }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "3.0.1188.0")]
    [Serializable]
    [XmlType(TypeName = "TOsobaNiefizycznaPelna1AdresSiedziby", Namespace = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [DesignerCategory("code")]
    public class TOsobaNiefizycznaPelna1AdresSiedziby : TAdres1 {
        private string _rodzajAdresu = "RAD";

        [XmlAttribute]
        public string rodzajAdresu {
            get {
                return _rodzajAdresu;
            }
            set {
                _rodzajAdresu = value;
            }
        }
    }
}

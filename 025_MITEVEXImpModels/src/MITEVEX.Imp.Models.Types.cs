namespace MITEVEX.Imp.Models {

    // The types that DecMessage (MITEVEX.Imp.Models.cs) names; nothing reads their members, the DEC
    // processor works on the XML itself.

    public partial class DecListItemType {
    }

    public partial class DecContainerType {
    }

    public partial class DecLicenseType {
    }

    public partial class DecFreeTxtType {
    }

    public partial class DecSignType {
    }

    public partial class TrnHeadType {
    }

    public partial class TrnListType {
    }

    public partial class TrnContainerType {
    }

    public partial class TrnContaGoodsType {
    }

    public partial class DecSupplementListType {
    }

    public partial class DecMessageSddTax {
    }
}

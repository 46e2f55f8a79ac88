namespace nfse_dbseller {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// IncludeInSchema=false keeps this enum out of exported schemas; it only tells the serializer
    /// which element name a choice member holds.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        Cpf,
        
        Cnpj,
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemChoiceType2 {
        
        /// <summary>
        /// Member names must match the reply's element names exactly, since the serializer maps
        /// elements to these values by name.
        /// </summary>
        Protocolo,
        
        ListaMensagemRetorno,
        
        DataRecebimento,
        
        NumeroLote,
    }
}

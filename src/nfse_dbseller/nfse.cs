/*
 * Declares the classes that XmlSerializer maps to and from the request and response documents of
 * an NFS-e web service. Classes marked XmlRoot, such as EnviarLoteRpsEnvio, ConsultarLoteRpsEnvio,
 * ConsultarNfseRpsEnvio and CancelarNfseEnvio, sit at the top of a document; the tc-prefixed
 * classes nest beneath them as child elements. A value-type field with a matching bool named with
 * the Specified suffix is written only when that bool is true. Every other value-type field is
 * always written, even when it holds its default. Null reference fields produce no element, so
 * optional groups are left out by leaving them null.
 */
namespace nfse_dbseller {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// IncludeInSchema=false keeps this enum out of any generated schema. It only selects which
    /// element name tcCpfCnpj.Item is written under.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        
        /// <summary>
        /// As the first member, Cpf is the default value of a new ItemChoiceType1. A tcCpfCnpj
        /// whose ItemElementName is never set therefore writes its Item as a Cpf element.
        /// </summary>
        Cpf,
        
        Cnpj,
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IncludeInSchema=false)]
    public enum ItemChoiceType2 {
        
        Protocolo,
        
        ListaMensagemRetorno,
        
        DataRecebimento,
        
        NumeroLote,
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj {
        /// <summary>
        /// Item holds the digits for either choice. XmlChoiceIdentifier makes the serializer read
        /// ItemElementName to pick the element name. For example, Item "12345678000199" with
        /// ItemElementName Cnpj is written as a Cnpj element. If ItemElementName is left at its
        /// default, the same value is written as Cpf.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Cnpj", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Cpf", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item;
        
        /// <summary>
        /// On deserialization this is set from the element name that was read, either Cpf or Cnpj.
        /// It is never written as XML itself.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps {
        /// <summary>
        /// The text is held as a string and tagged with the schema type nonNegativeInteger. The
        /// field itself accepts any string, and numbers are neither parsed nor range-checked here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Numero;
        
        public string Serie;
        
        /// <summary>
        /// sbyte limits this code to -128..127. Because it has no Specified flag, it is always
        /// written, and an unset Tipo goes out as 0.
        /// </summary>
        public sbyte Tipo;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPrestador {
        /// <summary>
        /// Unlike the tomador, the prestador is identified by a plain Cnpj string, with no Cpf
        /// alternative.
        /// </summary>
        public string Cnpj;
        
        public string InscricaoMunicipal;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoTomador {
        public tcCpfCnpj CpfCnpj;
        
        public string InscricaoMunicipal;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoIntermediarioServico {
        public string RazaoSocial;
        
        public tcCpfCnpj CpfCnpj;
        
        public string InscricaoMunicipal;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco {
        public string Endereco;
        
        public string Numero;
        
        public string Complemento;
        
        public string Bairro;
        
        public int CodigoMunicipio;
        
        /// <summary>
        /// CodigoMunicipio is written only while this is true. When this is false, a
        /// CodigoMunicipio of 0 produces no element. Reading a document that contains the element
        /// sets this to true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodigoMunicipioSpecified;
        
        public string Uf;
        
        public int Cep;
        
        /// <summary>
        /// Same pattern for Cep, which is an int. A postal code with leading zeros loses them when
        /// it is written, for example 01310100 becomes 1310100.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CepSpecified;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato {
        public string Telefone;
        
        public string Email;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador {
        public tcIdentificacaoTomador IdentificacaoTomador;
        
        public string RazaoSocial;
        
        public tcEndereco Endereco;
        
        public tcContato Contato;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosPrestador {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        
        public tcEndereco Endereco;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcValores {
        /// <summary>
        /// ValorServicos has no Specified flag, so it is always written; an unset value appears as
        /// 0. The other amounts in this class are optional and depend on their flags.
        /// </summary>
        public decimal ValorServicos;
        
        public decimal ValorDeducoes;
        
        /// <summary>
        /// Setting ValorDeducoes alone does nothing. With ValorDeducoes = 50.00 but this flag still
        /// false, no ValorDeducoes element is written. Every optional amount below follows the same
        /// rule with its own flag.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorDeducoesSpecified;
        
        public decimal ValorPis;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorPisSpecified;
        
        public decimal ValorCofins;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCofinsSpecified;
        
        public decimal ValorInss;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorInssSpecified;
        
        public decimal ValorIr;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIrSpecified;
        
        public decimal ValorCsll;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorCsllSpecified;
        
        /// <summary>
        /// IssRetido has no Specified flag and is always written, even when it is 0.
        /// </summary>
        public sbyte IssRetido;
        
        public decimal ValorIss;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIssSpecified;
        
        public decimal ValorIssRetido;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorIssRetidoSpecified;
        
        public decimal OutrasRetencoes;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OutrasRetencoesSpecified;
        
        public decimal BaseCalculo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseCalculoSpecified;
        
        public decimal Aliquota;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AliquotaSpecified;
        
        public decimal ValorLiquidoNfse;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorLiquidoNfseSpecified;
        
        public decimal DescontoIncondicionado;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescontoIncondicionadoSpecified;
        
        public decimal DescontoCondicionado;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescontoCondicionadoSpecified;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico {
        public tcValores Valores;
        
        public string ItemListaServico;
        
        public int CodigoCnae;
        
        /// <summary>
        /// CodigoCnae is written only while this flag is true. Reading a document sets the flag
        /// when the element is present.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodigoCnaeSpecified;
        
        public string CodigoTributacaoMunicipio;
        
        public string Discriminacao;
        
        /// <summary>
        /// Unlike tcEndereco.CodigoMunicipio, this one has no Specified flag. It is always written,
        /// as 0 if unset.
        /// </summary>
        public int CodigoMunicipio;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps {
        public tcIdentificacaoRps IdentificacaoRps;
        
        /// <summary>
        /// No DataType is given, so DataEmissao is written as an xs:dateTime and keeps its time of
        /// day. Contrast this with DataEmissaoRps and Competencia in tcInfNfse.
        /// </summary>
        public System.DateTime DataEmissao;
        
        public sbyte NaturezaOperacao;
        
        public sbyte RegimeEspecialTributacao;
        
        /// <summary>
        /// RegimeEspecialTributacao is written only when this is true. Because the field defaults
        /// to 0, leaving this flag false is how the element is omitted.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegimeEspecialTributacaoSpecified;
        
        public sbyte OptanteSimplesNacional;
        
        public sbyte IncentivadorCultural;
        
        public sbyte Status;
        
        /// <summary>
        /// Leave this null when no RPS is being replaced; null reference fields produce no element.
        /// IntermediarioServico follows the same rule.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        
        public tcDadosServico Servico;
        
        public tcIdentificacaoPrestador Prestador;
        
        public tcDadosTomador Tomador;
        
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        
        /// <summary>
        /// Serialized as an Id attribute on the InfRps element rather than as a child element. When
        /// Id is null, no attribute is written.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcRps {
        public tcInfRps InfRps;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps {
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string NumeroLote;
        
        public string Cnpj;
        
        public string InscricaoMunicipal;
        
        /// <summary>
        /// QuantidadeRps is set independently of ListaRps, and nothing in this class ties it to the
        /// array length. Two entries in ListaRps with QuantidadeRps left unset still write 0.
        /// </summary>
        public int QuantidadeRps;
        
        /// <summary>
        /// The array is wrapped in a single ListaRps element, and each tcRps becomes an Rps child
        /// inside it.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rps", IsNullable=false)]
        public tcRps[] ListaRps;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class EnviarLoteRpsEnvio {
        /// <summary>
        /// EnviarLoteRpsEnvio is an XmlRoot class, so an XmlSerializer built for it writes it as
        /// the document element, in the namespace given above.
        /// </summary>
        public tcLoteRps LoteRps;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class ConsultarLoteRpsEnvio {
        public tcIdentificacaoPrestador Prestador;
        
        /// <summary>
        /// The protocol is a plain string, written as text without any conversion.
        /// </summary>
        public string Protocolo;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class ConsultarNfseRpsEnvio {
        public tcIdentificacaoRps IdentificacaoRps;
        
        public tcIdentificacaoPrestador Prestador;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse {
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Numero;
        
        public string Cnpj;
        
        public string InscricaoMunicipal;
        
        public int CodigoMunicipio;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento {
        public tcIdentificacaoNfse IdentificacaoNfse;
        
        public string CodigoCancelamento;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class CancelarNfseEnvio {
        /// <summary>
        /// The cancellation request nests as Pedido, then InfPedidoCancelamento, then
        /// IdentificacaoNfse. InfPedidoCancelamento also carries its own Id attribute.
        /// </summary>
        public tcPedidoCancelamento Pedido;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetorno {
        public string Codigo;
        
        public string Mensagem;
        
        public string Correcao;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetornoLote {
        public tcIdentificacaoRps IdentificacaoRps;
        
        public string Codigo;
        
        public string Mensagem;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class ListaMensagemRetorno {
        /// <summary>
        /// XmlElement without a wrapper writes each array entry as a MensagemRetorno element
        /// directly under the root. For example, three messages become three sibling elements. A
        /// null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class ListaMensagemRetornoLote {
        [System.Xml.Serialization.XmlElementAttribute("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoOrgaoGerador {
        public int CodigoMunicipio;
        
        public string Uf;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfNfse {
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        public string Numero;
        
        public string CodigoVerificacao;
        
        public System.DateTime DataEmissao;
        
        public tcIdentificacaoRps IdentificacaoRps;
        
        /// <summary>
        /// DataType date writes only the calendar date, so the time part of the DateTime is dropped
        /// on output. When read back, the time comes out as midnight.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime DataEmissaoRps;
        
        public sbyte NaturezaOperacao;
        
        public sbyte OptanteSimplesNacional;
        
        public sbyte IncentivadorCultural;
        
        /// <summary>
        /// Competencia is also date-only. Any time of day set on it is lost on a round trip.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime Competencia;
        
        public tcDadosServico Servico;
        
        public tcDadosPrestador PrestadorServico;
        
        public tcDadosTomador TomadorServico;
        
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcNfse {
        public tcInfNfse InfNfse;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    public partial class tcCompNfse {
        public tcNfse Nfse;
    }
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http:/www.abrasf.org.br/nfse.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http:/www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class ConsultarNfseRpsResposta {
        /// <summary>
        /// Which of the two elements appears decides the runtime type. Reading a CompNfse element
        /// yields a tcCompNfse, and reading a ListaMensagemRetorno element yields a
        /// ListaMensagemRetorno, so callers must test the type of Item before using it. Assigning
        /// any other type makes serialization throw.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CompNfse", typeof(tcCompNfse))]
        [System.Xml.Serialization.XmlElementAttribute("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Base;
using Xamarin.Forms;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;

namespace NorroTec.Model
{
    /// <summary>
    /// Classe que representa o modelo de um detalhes do histórico de categorias.
    /// </summary>
    [DataContract]
    public class HistoricCategoryDetail
    {
        /// <summary>
        /// Id do usuário.
        /// </summary>
        [DataMember(Name = "UserId")]
        public int UserId { get; set; }

        /// <summary>
        /// Nome do usuário.
        /// </summary>
        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Login do usuário.
        /// </summary>
        [DataMember(Name = "Login")]
        public string Login { get; set; }

        /// <summary>
        /// Domínio do usuário.
        /// </summary>
        [DataMember(Name = "DomainName")]
        public string Domain { get; set; }

        /// <summary>
        /// CPF do usuário.
        /// </summary>
        [DataMember(Name = "CPF")]
        public string CPF { get; set; }

        /// <summary>
        /// Data de nascimento do usuário.
        /// </summary>
        [DataMember(Name = "BirthDate")]
        public string Birthdate { get; set; }


        /// <summary>
        /// Caminho para o avatar.
        /// </summary>
        [DataMember(Name = "AvatarUrl")]
        public string AvatarUrl { get; set; }

        /// <summary>
        /// Lista de categorias.
        /// </summary>
        [DataMember(Name = "Categories")]
        public List<HistoricCategory> Categories { get; set; }
    }
}

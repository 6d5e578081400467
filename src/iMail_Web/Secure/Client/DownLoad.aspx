<%@ Page Language="C#" Inherits="Priveren.Web.Client.DownLoad" %>

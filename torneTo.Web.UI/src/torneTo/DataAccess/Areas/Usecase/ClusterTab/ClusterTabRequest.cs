namespace torneTo.DataAccess.Areas.Usecase.ClusterTab
{
}

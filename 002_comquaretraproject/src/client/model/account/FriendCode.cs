namespace com.quaretra.project.client.model.account {
}
